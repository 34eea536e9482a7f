/*
 * Shows a dynamic byte property as a set of selectable buttons, one per visible collection item
 * from a UiControl configuration. The static factories generate the property through
 * PropertyVault.Default, build the item list with GetAvailableSelections and choose how many
 * buttons go in a row. After construction the control listens to two sources. On property changes,
 * a value that matches no item is reset to its default. On collection changes, allowed values are
 * added or removed through the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Configuration.Generator.Conventions;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Types;
using UI.Core.Localization;
using TypeConverter = UI.Core.Helpers.Types.TypeConverter;

#pragma warning disable SA1313
#pragma warning disable SA1204
#pragma warning disable SA1101
#pragma warning disable SA1401

namespace UI.Core.Factory.Controls
{
    public class StateSwitchControl : CollectionControlBase<byte>, ILocalizable
    {
        /// <summary>
        /// Sets the layout width: table controls use the visible item count, IO controls use the
        /// full item count and the others use 2.
        /// </summary>
        private int _buttonsInRow;
        /// <summary>
        /// Set only by the first CreateIo overload; it is null otherwise.
        /// </summary>
        private Action<object> _onItemMouseUpPredicate;

        /// <summary>
        /// The property handler is subscribed before Collection exists, and the collection handler
        /// is attached after the collection is filled from the list. As a result, the initial items
        /// raise no Add notifications, and only later changes reach Collection_CollectionChanged.
        /// </summary>
        public StateSwitchControl(DynamicPropertyBase property, List<SelectableDynamicPropertyBase<byte>> collection, int buttonsInRow = 2)
        {
            ButtonsInRow = buttonsInRow;

            Property = property;
            Property.PropertyChanged += StateChanged;

            Collection = new ObservableCollection<SelectableDynamicPropertyBase<byte>>(collection);
            Collection.CollectionChanged += Collection_CollectionChanged;
        }

        public override ControlType ControlType => ControlType.StateSwitch;

        public int ButtonsInRow
        {
            get => _buttonsInRow;
            set => SetProperty(ref _buttonsInRow, value);
        }

        public Action<object> OnItemMouseUpPredicate
        {
            get => _onItemMouseUpPredicate;
            set => SetProperty(ref _onItemMouseUpPredicate, value);
        }

        /// <summary>
        /// The id is formatted with the invariant culture; for example, id 42 gives "42", which is
        /// also the localization key, and "42.tooltip" for the tooltip.
        /// </summary>
        public string PropertyId => Property.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public string LocalizationKey => PropertyId;

        public string TooltipLocalizationKey => LocalizationKey + ".tooltip";

        public string UnlocalizedValue { get; private set; }

        public object[] Params => null;

        public string ParameterGroupName { get; set; }

        /// <summary>
        /// Keeps the property's value among the offered items: a value that matches no item, such
        /// as 5 with items 0 and 1, is reset to the property's default. Collapsed controls skip the
        /// check, and with an empty collection every value triggers the reset.
        /// </summary>
        private void StateChanged(object prop, PropertyChangedEventArgs e)
        {
            if (Visibility is Visibility.Collapsed)
            {
                return;
            }

            if (!(prop is DynamicPropertyBase dp))
            {
                return;
            }

            // The value is converted to byte so it can be compared with the items' byte values.
            var currentValue = (byte)TypeConverter.Convert(typeof(byte), dp.GetValue());
            if (Collection.All(x => x.Value != currentValue))
            {
                dp.ResetToDefault();
            }
        }

        /// <summary>
        /// Mirrors collection edits into the base class's allowed values; only Add and Remove are
        /// handled, so Replace, Move and Reset change nothing here.
        /// </summary>
        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (SelectableDynamicPropertyBase<byte> newItem in e.NewItems)
                    {
                        AddAllowedValue(newItem.Value);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (SelectableDynamicPropertyBase<byte> oldItem in e.OldItems)
                    {
                        RemoveAllowedValue(oldItem.Value);
                    }

                    break;
            }
        }

        /// <summary>
        /// In table mode, one row holds every visible item; otherwise there are two buttons per
        /// row.
        /// </summary>
        public static StateSwitchControl Create(UiControl uiControl, bool isTableControl = false)
        {
            var dp = PropertyVault.Default.GenerateProperty(uiControl);

            var availableValues = GetAvailableSelections(uiControl);
            return new StateSwitchControl(dp, availableValues, isTableControl ? uiControl.CollectionConfiguration.CollectionItems.Count(x => x.Visible is true) : 2)
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                LabelControl = LabelControl.Create(uiControl)
            };
        }

        /// <summary>
        /// Places all items in a single row and attaches an optional mouse-up callback.
        /// </summary>
        public static StateSwitchControl CreateIo(UiControl uiControl, Action<object> onItemMouseUpPredicate = null)
        {
            var dp = PropertyVault.Default.GenerateProperty(uiControl);

            var availableValues = GetAvailableSelections(uiControl);
            return new StateSwitchControl(dp, availableValues, availableValues.Count)
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                LabelControl = LabelControl.Create(uiControl),
                OnItemMouseUpPredicate = onItemMouseUpPredicate
            };
        }

        /// <summary>
        /// Works like CreateIo, but the property is generated for an explicit parameter id and
        /// default value, and no mouse-up callback is set.
        /// </summary>
        public static StateSwitchControl CreateIo(int parameterId, UiControl uiControl, object defaultValue)
        {
            var dp = PropertyVault.Default.GenerateProperty(parameterId, uiControl, defaultValue);
            var availableValues = GetAvailableSelections(parameterId, uiControl);

            return new StateSwitchControl(dp, availableValues, availableValues.Count)
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                LabelControl = LabelControl.Create(uiControl)
            };
        }

        /// <summary>
        /// Uses the default of two buttons per row and records the parameter group name.
        /// </summary>
        public static StateSwitchControl CreateGeoFencing(int parameterId, UiControl uiControl, object defaultValue, string parameterGroupName = "")
        {
            var dp = PropertyVault.Default.GenerateProperty(parameterId, uiControl, defaultValue);

            var availableValues = GetAvailableSelections(parameterId, uiControl);
            return new StateSwitchControl(dp, availableValues)
            {
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                LabelControl = LabelControl.Create(uiControl),
                ParameterGroupName = parameterGroupName
            };
        }

        /// <summary>
        /// Only visible items become selections; each is keyed by the control's ParameterId, has
        /// its value converted to byte and carries the item's visibility dependency id and values.
        /// </summary>
        private static List<SelectableDynamicPropertyBase<byte>> GetAvailableSelections(UiControl uiControl)
        {
            var availableSelections = new List<SelectableDynamicPropertyBase<byte>>();

            // Parse Collection Values
            foreach (var item in uiControl.CollectionConfiguration.CollectionItems.Where(x => x.Visible is true))
            {
                availableSelections.Add(new SelectableDynamicPropertyBase<byte>(item.Text)
                {
                    Key = uiControl.ParameterId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    CollectionName = uiControl.CollectionConfiguration.Name,
                    Value = (byte)TypeConverter.Convert(typeof(byte), item.Value),
                    VisibilityFromId = item.VisibilityDependOnId,
                    VisibilityFromValues = item.VisibilityDependOnValues
                });
            }

            return availableSelections;
        }

        /// <summary>
        /// Same as the other overload, but keyed by the given parameterId and without copying
        /// visibility dependencies.
        /// </summary>
        private static List<SelectableDynamicPropertyBase<byte>> GetAvailableSelections(int parameterId, UiControl uiControl)
        {
            var availableSelections = new List<SelectableDynamicPropertyBase<byte>>();

            // Parse Collection Values
            foreach (var item in uiControl.CollectionConfiguration.CollectionItems.Where(x => x.Visible is true))
            {
                availableSelections.Add(new SelectableDynamicPropertyBase<byte>(item.Text)
                {
                    Key = parameterId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    CollectionName = uiControl.CollectionConfiguration.Name,
                    Value = (byte)TypeConverter.Convert(typeof(byte), item.Value),
                });
            }

            return availableSelections;
        }
    }
}
