/*
 * Turns a UiControl description into a typed dynamic property. Each public factory method builds
 * one property class from the control's ParameterId, Default and ReadOnly, plus settings specific
 * to that type. It then passes the property to InitializeProperty before returning it. The numeric
 * factories share one constructor shape, the string factory adds length bounds, and only the Int32
 * factory can attach a converter. One static converter instance is shared by every Int32 property
 * that asks for it.
 */
#nullable enable

using System;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Converters.ConfigurationConverters;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory
{
    public static class PropertyObjectCreator
    {
        /// <summary>
        /// Created once with the class and handed to every Int32 property whose control names this
        /// converter, so all those properties reference the same object.
        /// </summary>
        private static readonly IntToMinutesConverter IntToMinutesConverter = new();

        public static ObjectDynamicProperty CreateObjectDynamicProperty(UiControl uiControl)
        {
            // Unlike the other factories, the default goes through initializers onto both Value
            // and DefaultValue rather than into a constructor.
            var property = new ObjectDynamicProperty
            {
                Id = uiControl.ParameterId,
                Value = uiControl.Default,
                DefaultValue = uiControl.Default,
                IsReadonly = uiControl.ReadOnly
            };

            // Runs after Id and IsReadonly are set, so the reset and commit act on a fully
            // populated property.
            InitializeProperty(property);
            return property;
        }

        public static StringDynamicProperty CreateteStringDynamicProperty(UiControl uiControl)
        {
            // Default, TextMinLength and TextMaxLength go to the constructor as arguments, and Id
            // and IsReadonly follow as initializers.
            var property = new StringDynamicProperty(uiControl.Default,
                uiControl.TextMinLength, uiControl.TextMaxLength)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static ByteDynamicProperty CreateteByteDynamicProperty(UiControl uiControl)
        {
            // Every numeric factory passes Default, Increment, Min, Max and FontSize positionally
            // in this order, so a change to a constructor's parameter order means updating each
            // call here.
            var property = new ByteDynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static Int16DynamicProperty CreateteInt16DynamicProperty(UiControl uiControl)
        {
            var property = new Int16DynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static UInt16DynamicProperty CreateteUInt16DynamicProperty(UiControl uiControl)
        {
            var property = new UInt16DynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static Int32DynamicProperty CreateteInt32DynamicProperty(UiControl uiControl)
        {
            var property = new Int32DynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };
            
            // The name is compared after ToLowerInvariant, so "IntToMinutes" and "INTTOMINUTES"
            // both match. A null Converter skips the comparison, and any other name leaves the
            // property without a converter.
            if (uiControl.Converter != null && uiControl.Converter.ToLowerInvariant().Equals("inttominutes"))
            {
                // Assigned before InitializeProperty, so the converter is already in place when
                // the property is reset and committed.
                property.Converter = IntToMinutesConverter;
            }

            InitializeProperty(property);
            return property;
        }
        
        public static UInt32DynamicProperty CreateteUInt32DynamicProperty(UiControl uiControl)
        {
            var property = new UInt32DynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static Int64DynamicProperty CreateteInt64DynamicProperty(UiControl uiControl)
        {
            var property = new Int64DynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static UInt64DynamicProperty CreateteUInt64DynamicProperty(UiControl uiControl)
        {
            var property = new UInt64DynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static FloatDynamicProperty CreateteFloatDynamicProperty(UiControl uiControl)
        {
            var property = new FloatDynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }
        
        public static DoubleDynamicProperty CreateteDoubleynamicProperty(UiControl uiControl)
        {
            var property = new DoubleDynamicProperty(uiControl.Default, 
                uiControl.Increment, uiControl.Min, uiControl.Max, uiControl.FontSize)
            {
                Id = uiControl.ParameterId,
                IsReadonly = uiControl.ReadOnly
            };

            InitializeProperty(property);
            return property;
        }

        /// <summary>
        /// Calls ResetToDefault and then Commit on the property it is given. Each public factory
        /// calls it exactly once, as its last step before returning.
        /// </summary>
        private static void InitializeProperty(DynamicPropertyBase property)
        {
            property.ResetToDefault();
            property.Commit();
        }
    }
}
