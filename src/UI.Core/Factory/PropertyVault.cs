/*
 * Keeps every generated configuration parameter as a typed dynamic property in a Hashtable keyed
 * by parameter id, and moves values between those properties and device responses, imported
 * configurations and change lists. GenerateProperty picks a builder from the control's parameter
 * type string. Each builder adds the property to the table and registers it with the messenger.
 * Numeric builders also queue actions that clamp the property's limits to the values of the
 * parameters named by MinId and MaxId; these wait in a DependencyMap until their source property
 * exists, and each GenerateProperty call attaches the ones it can. A loaded-from-device flag, set
 * by the update methods and cleared by Clear, decides whether ResolveChanges returns every value
 * or only modified ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using Configuration.Generator.Shared.Adapters.Interfaces;
using Configuration.Generator.Shared.XmlModels;
using FMB.Portation;
using NLog;
using SerialPortWrapper;
using UI.Core.EventMessenger;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory
{
    public sealed class PropertyVault
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by UpdateVault and UpdatePropertyVaultWithNewValues and reset by Clear; while false,
        /// ResolveChanges reports every property as changed.
        /// </summary>
        private bool _loadedFromDevice = false;
        private static PropertyVault _default;
        /// <summary>
        /// Min/max clamping actions keyed by the id of the parameter whose value drives them. They
        /// are held here until a property with that id exists.
        /// </summary>
        private readonly DependencyMap _dependencies;
        private readonly IRuleDependencyCreator _ruleDependencyCreator;

        private static readonly object Lock = new object();
        /// <summary>
        /// Lazily creates one shared instance with double-checked locking. The constructor is
        /// public, so other instances can still be created alongside it.
        /// </summary>
        public static PropertyVault Default
        {
            get
            {
                // Fast path that skips the lock once the instance exists.
                if (_default != null) return _default;
                lock (Lock)
                {
                    // Checked again inside the lock so two threads that both saw null create only
                    // one instance.
                    if (_default == null)
                    {
                        _default = new PropertyVault();
                    }
                }

                return _default;
            }
        }
        /// <summary>
        /// Values are DynamicPropertyBase instances keyed by int parameter id. The Hashtable
        /// indexer returns null for a missing key, which the is/as checks below rely on.
        /// </summary>
        public Hashtable DynamicProperties { get; } = new Hashtable();

        public PropertyVault()
        {
            _dependencies = new DependencyMap();
            // Resolved from the service locator once per instance; AssignRules uses it to build
            // rule actions.
            _ruleDependencyCreator = ResourceLocator.GetInstance<IRuleDependencyCreator>();
        }

        /// <summary>
        /// Bound actions by the parameter they wait for; several controls may wait for one parameter.
        /// </summary>
        private sealed class DependencyMap : Dictionary<Int32, Action<Object>>
        {
            /// <summary>
            /// Unlike Dictionary.Add, a repeated key does not throw; the new action is chained onto
            /// the existing multicast delegate, so both run in the order added. It hides rather
            /// than overrides the base Add, so it applies only when called through a DependencyMap
            /// reference.
            /// </summary>
            public new void Add(Int32 key, Action<Object> value) => this[key] = TryGetValue(key, out var existing) ? existing + value : value;
        }

        /// <summary>
        /// Leaves queued min/max actions in place; ClearDependenciesList drops those separately.
        /// </summary>
        public void Clear()
        {
            DynamicProperties.Clear();
            _loadedFromDevice = false;
        }

        public void Add(DynamicPropertyBase property)
        {
            // An id already holding a property keeps it, so the first property added wins. If the
            // key holds some other object, Hashtable.Add throws ArgumentException.
            if (DynamicProperties[property.Id] is DynamicPropertyBase) return;
            DynamicProperties.Add(property.Id, property);
        }

        /// <summary>
        /// Links existing properties by rule. Rules or dependencies whose ids are not yet in the
        /// table are skipped, so call this after the properties have been generated.
        /// </summary>
        public void AssignRules(IEnumerable<PropertyRule> rules)
        {
            if (rules == null) return;
            foreach (var rule in rules)
            {
                var dependent = DynamicProperties[rule.ParameterId] as DynamicPropertyBase;
                if (dependent == null) continue;
                foreach (var dependency in rule.Dependencies)
                {
                    var target = DynamicProperties[dependency.ParameterId] as DynamicPropertyBase;
                    if (target == null) continue;
                    // The created action is attached to the property named by the dependency and
                    // carries the rule's own property as its target.
                    var action = _ruleDependencyCreator.Create(rule.Value, dependency, dependent);
                    target.AddDependency(action);
                }
            }
        }

        public void ClearDependenciesList()
        {
            _dependencies.Clear();
        }

        /// <summary>
        /// Object properties get no group name and no min/max links.
        /// </summary>
        private ObjectDynamicProperty HandleObjectDynamicPropertyGeneration(UiControl uiControl)
        {
            var property = PropertyObjectCreator.CreateObjectDynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            return property;
        }

        private StringDynamicProperty HandleStringDynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteStringDynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            var hasList = !String.IsNullOrEmpty(uiControl.List);
            // A string control with a list is not registered with the messenger.
            if (hasList == false) Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        private ByteDynamicProperty HandleByteDynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteByteDynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            // A MinId of 0 means the lower limit does not follow another parameter.
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        // Decimal.MinValue marks "no static minimum" and maps to 0. Any other Min
                        // goes through an explicit decimal-to-byte conversion, which throws
                        // OverflowException outside 0–255.
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? Byte.MinValue : (Byte)uiControl.Min;
                        // The effective minimum is the larger of the static Min and the driving
                        // value: with Min 10, an incoming 25 gives 25 and an incoming 5 gives 10.
                        // The incoming object must be a boxed Byte, since the cast unboxes it.
                        property.MinValue = min > (Byte)minIdValue ? min : (Byte)minIdValue;
                    }
                    );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        // Decimal.MaxValue marks "no static maximum" and maps to 255.
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? Byte.MaxValue : (Byte)uiControl.Max;
                        // The effective maximum is the smaller of the two: with Max 200, an
                        // incoming 150 gives 150 and an incoming 230 gives 200.
                        property.MaxValue = max < (Byte)maxIdValue ? max : (Byte)maxIdValue;
                    }
                );
            }
            // Registration follows the min/max setup, so a failed conversion in the setup code
            // above leaves the property in the table but unregistered.
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Same clamping as the Byte builder, with Int16 bounds; the driving value must be a boxed
        /// Int16.
        /// </summary>
        private Int16DynamicProperty HandleInt16DynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteInt16DynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? Int16.MinValue : (Int16)uiControl.Min;
                        property.MinValue = min > (Int16)minIdValue ? min : (Int16)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? Int16.MaxValue : (Int16)uiControl.Max;
                        property.MaxValue = max < (Int16)maxIdValue ? max : (Int16)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Same clamping as the Byte builder, with UInt16 bounds; the driving value must be a boxed
        /// UInt16.
        /// </summary>
        private UInt16DynamicProperty HandleUInt16DynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteUInt16DynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? UInt16.MinValue : (UInt16)uiControl.Min;
                        property.MinValue = min > (UInt16)minIdValue ? min : (UInt16)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? UInt16.MaxValue : (UInt16)uiControl.Max;
                        property.MaxValue = max < (UInt16)maxIdValue ? max : (UInt16)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Same clamping as the Byte builder, with Int32 bounds; the driving value must be a boxed
        /// Int32.
        /// </summary>
        private Int32DynamicProperty HandleInt32DynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteInt32DynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? Int32.MinValue : (Int32)uiControl.Min;
                        property.MinValue = min > (Int32)minIdValue ? min : (Int32)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? Int32.MaxValue : (Int32)uiControl.Max;
                        property.MaxValue = max < (Int32)maxIdValue ? max : (Int32)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Same clamping as the Byte builder, with UInt32 bounds; the driving value must be a boxed
        /// UInt32.
        /// </summary>
        private UInt32DynamicProperty HandleUInt32DynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteUInt32DynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? UInt32.MinValue : (UInt32)uiControl.Min;
                        property.MinValue = min > (UInt32)minIdValue ? min : (UInt32)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? UInt32.MaxValue : (UInt32)uiControl.Max;
                        property.MaxValue = max < (UInt32)maxIdValue ? max : (UInt32)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Same clamping as the Byte builder, with Int64 bounds; also used for bitmask controls.
        /// The driving value must be a boxed Int64.
        /// </summary>
        private Int64DynamicProperty HandleInt64DynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteInt64DynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? Int64.MinValue : (Int64)uiControl.Min;
                        property.MinValue = min > (Int64)minIdValue ? min : (Int64)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? Int64.MaxValue : (Int64)uiControl.Max;
                        property.MaxValue = max < (Int64)maxIdValue ? max : (Int64)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Same clamping as the Byte builder, with UInt64 bounds; the driving value must be a boxed
        /// UInt64.
        /// </summary>
        private UInt64DynamicProperty HandleUInt64DynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteUInt64DynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? UInt64.MinValue : (UInt64)uiControl.Min;
                        property.MinValue = min > (UInt64)minIdValue ? min : (UInt64)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? UInt64.MaxValue : (UInt64)uiControl.Max;
                        property.MaxValue = max < (UInt64)maxIdValue ? max : (UInt64)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Same clamping with Single bounds. Decimal-to-float conversion does not throw, so any
        /// static Min or Max is accepted.
        /// </summary>
        private FloatDynamicProperty HandleFloatDynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteFloatDynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = uiControl.Min.Equals(Decimal.MinValue) ? Single.MinValue : (Single)uiControl.Min;
                        property.MinValue = min > (Single)minIdValue ? min : (Single)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = uiControl.Max.Equals(Decimal.MaxValue) ? Single.MaxValue : (Single)uiControl.Max;
                        property.MaxValue = max < (Single)maxIdValue ? max : (Single)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Unlike the other numeric builders, the Decimal.MinValue/MaxValue sentinels are not
        /// mapped. They convert to about ±7.9e28, which still leaves ordinary values unbounded on
        /// that side.
        /// </summary>
        private DoubleDynamicProperty HandleDoubleDynamicPropertyGeneration(UiControl uiControl, string parameterGroupName)
        {
            var property = PropertyObjectCreator.CreateteDoubleynamicProperty(uiControl);
            DynamicProperties.Add(uiControl.ParameterId, property);
            if (uiControl.MinId != 0)
            {
                _dependencies.Add(uiControl.MinId,
                    (minIdValue) =>
                    {
                        var min = (Double)uiControl.Min;
                        property.MinValue = min > (Double)minIdValue ? min : (Double)minIdValue;
                    }
                );
            }

            if (uiControl.MaxId != 0)
            {
                _dependencies.Add(uiControl.MaxId,
                    (maxIdValue) =>
                    {
                        var max = (Double)uiControl.Max;
                        property.MaxValue = max < (Double)maxIdValue ? max : (Double)maxIdValue;
                    }
                );
            }
            Messenger.Instance.Register(property, x => x.Value, uiControl.ParameterId);
            property.ParameterGroupName = parameterGroupName;
            return property;
        }

        /// <summary>
        /// Returns the property for the control's parameter id, building it on first request.
        /// Returns null for an unknown type.
        /// </summary>
        public DynamicPropertyBase GenerateProperty(UiControl uiControl, string parameterGroupName = null)
        {
            // This early return sits before the try, so it does not run the dependency binding in
            // the finally block.
            if (DynamicProperties[uiControl.ParameterId] is DynamicPropertyBase property)
            {
                return property;
            }
            try
            {
                // Matching is case-insensitive through the invariant culture. A null ParameterType
                // throws here, and the finally block still runs.
                switch (uiControl.ParameterType.ToLower(CultureInfo.InvariantCulture))
                {
                    case "object":
                        {
                            return HandleObjectDynamicPropertyGeneration(uiControl);
                        }
                    // mac, pin, string and lls all become string properties.
                    case "mac":
                    case "pin":
                    case "string":
                    case "lls":
                        {
                            return HandleStringDynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "byte":
                        {
                            return HandleByteDynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "int16":
                        {
                            return HandleInt16DynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "uint16":
                        {
                            return HandleUInt16DynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "int32":
                        {
                            return HandleInt32DynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "uint32":
                        {
                            return HandleUInt32DynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "int64":
                    // Bitmask controls are stored as Int64 properties.
                    case "bitmask":
                        {
                            return HandleInt64DynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "uint64":
                        {
                            return HandleUInt64DynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "float":
                        {
                            return HandleFloatDynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    case "double":
                        {
                            return HandleDoubleDynamicPropertyGeneration(uiControl, parameterGroupName);
                        }
                    // Nothing is added to the table for an unknown type.
                    default:
                        {
                            return null;
                        }
                }
            }
            finally
            {
                // Binds queued clamping actions whose source property now exists, then drops them
                // from the queue; the rest wait for a later call. For example, if control 200 has
                // MinId 150 and 150 is not built yet, the action stays queued until 150 is
                // generated, and that call's finally attaches it to property 150.
                var assignedKeys = new List<Int32>();
                foreach (var dependency in _dependencies)
                {
                    if (DynamicProperties[dependency.Key] is DynamicPropertyBase dependencyProperty)
                    {
                        dependencyProperty.AddDependency(dependency.Value);
                        assignedKeys.Add(dependency.Key);
                    }
                }
                // Keys are removed after the loop because changing a Dictionary while enumerating
                // it throws InvalidOperationException.
                foreach (var key in assignedKeys)
                {
                    _dependencies.Remove(key);
                }
            }
        }

        /// <summary>
        /// Builds a property for an explicit id and seeds it with a default value when the control
        /// defines none.
        /// </summary>
        public DynamicPropertyBase GenerateProperty(Int32 parameterId, UiControl uiControl, Object defaultValue, string groupName = null)
        {
            // Overwrites the caller's control id, so the passed UiControl is changed.
            uiControl.ParameterId = parameterId;

            var property = GenerateProperty(uiControl, groupName);
            if (property == null)
            {
                return null;
            }

            // A control with its own Default string keeps it, and defaultValue is ignored.
            if (!string.IsNullOrEmpty(uiControl.Default))
            {
                return property;
            }

            // Resets to the supplied default and commits it, so the property starts out unmodified
            // at that value.
            property.ResetToDefault(defaultValue);
            property.Commit();

            return property;
        }

        /// <summary>
        /// Collects the values to send. Before any load from the device, every property is
        /// included; after one, only those flagged as modified.
        /// </summary>
        public Result<Dictionary<Int32, Object>> ResolveChanges()
        {
            var changedValues = new Dictionary<Int32, Object>();
            foreach (DictionaryEntry entry in DynamicProperties)
            {
                if (!(entry.Value is DynamicPropertyBase dynamicProperty)) continue;
                if (!_loadedFromDevice || dynamicProperty.WasModified)
                {
                    var value = dynamicProperty.GetValue();
                    Log.Debug($"{dynamicProperty.Id} changed to {value}");
                    changedValues.Add(dynamicProperty.Id, value);
                }
            }

            // When more than one value changed and id 141 is among them, the entries are copied
            // into a new dictionary in ascending key order. Otherwise they keep the Hashtable's
            // unspecified order.
            if (changedValues.Count > 1 && changedValues.ContainsKey(141))
            {
                var newValues = new Dictionary<Int32, Object>();
                foreach (var value in changedValues.OrderBy(x => x.Key))
                {
                    newValues.Add(value.Key, value.Value);
                }
                return Result.Ok(newValues);
            }

            return Result.Ok(changedValues);
        }

        /// <summary>
        /// Update vault
        /// </summary>
        public Result UpdateVault(Dictionary<Int32, Object> propertyValues)
        {
            // Commits each received value; ids with no property are skipped, and the result is
            // always Ok.
            foreach (var item in propertyValues)
            {
                (DynamicProperties[item.Key] as DynamicPropertyBase)?.CommitValue(item.Value);
            }
            // From now on, ResolveChanges reports only modified properties.
            _loadedFromDevice = true;
            return Result.Ok();
        }

        /// <summary>
        /// Always returns Ok, including when the key is missing.
        /// </summary>
        public Result UpdateProperty(Int32 key, object value)
        {
            if (DynamicProperties.ContainsKey(key))
            {
                (DynamicProperties[key] as DynamicPropertyBase)?.UpdateValue(value);
            }
            return Result.Ok();
        }

        /// <summary>
        /// Fails when the id is absent or its entry is not a DynamicPropertyBase.
        /// </summary>
        public Result<DynamicPropertyBase> GetProperty(Int32 key)
        {
            if (DynamicProperties.ContainsKey(key))
            {
                if (DynamicProperties[key] is DynamicPropertyBase propertyBase)
                { 
                    return Result.Ok(propertyBase); 
                }
            }
            return Result.Fail<DynamicPropertyBase>("Property not available");
        }

        /// <summary>
        /// Always returns Ok; an unknown key does nothing.
        /// </summary>
        public Result ResetProperty(Int32 key)
        {
            if (DynamicProperties.ContainsKey(key))
            {
                (DynamicProperties[key] as DynamicPropertyBase)?.ResetToDefault();
            }
            return Result.Ok();
        }

        /// <summary>
        /// Applies a device response: every received id is reset to its default first, then the
        /// values are committed in two full passes.
        /// </summary>
        public async Task<Result> UpdatePropertyVaultWithNewValues(IEnumerable<ResponseValue> parameters)
        {
            var result = Result.Ok();
            // Materialised once because the sequence is walked three times. Convert.ToInt32 turns
            // each key into the int table key.
            var responseValues = parameters.ToList();
            foreach (var responseValue in responseValues)
            {
                (DynamicProperties[Convert.ToInt32(responseValue.Key)] as DynamicPropertyBase)?.ResetToDefault();
            }
            foreach (var responseValue in responseValues)
            {
                (DynamicProperties[Convert.ToInt32(responseValue.Key)] as DynamicPropertyBase)?.CommitValue(responseValue.Value);
            }
            // The second pass commits each value again, after every received value has been
            // committed once.
            foreach (var responseValue in responseValues)
            {
                (DynamicProperties[Convert.ToInt32(responseValue.Key)] as DynamicPropertyBase)?.CommitValue(responseValue.Value);
            }
            // Marks the vault as loaded, narrowing later ResolveChanges output to modified
            // properties.
            _loadedFromDevice = true;
            // The work is synchronous; the task is already complete when returned, and the result
            // is always Ok.
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Loads an imported configuration. Every property is reset to its default, the imported
        /// values are applied twice as updates, and then one derived value is filled in.
        /// </summary>
        public Result SetProperties(ConfigurationPortation portation)
        {
            var result = Result.Ok();
            // The hard cast requires every table value to be a DynamicPropertyBase, otherwise
            // InvalidCastException is thrown.
            foreach (var property in DynamicProperties.Values)
            {
                ((DynamicPropertyBase)property).ResetToDefault();
            }
            // Ids in the import that have no property are skipped.
            foreach (var item in portation.ConfigurationPortationItems)
            {
                (DynamicProperties[item.Id] as DynamicPropertyBase)?.UpdateValue(item.Value);
            }
            // The second pass applies each value again after all of them have been applied once.
            foreach (var item in portation.ConfigurationPortationItems)
            {
                (DynamicProperties[item.Id] as DynamicPropertyBase)?.UpdateValue(item.Value);
            }
            ResolveConfigurationExceptions(portation);
            return result;
        }

        private void ResolveConfigurationExceptions(ConfigurationPortation portation)
        {
            // Only acts when property 138 exists in the vault.
            if (DynamicProperties[138] is DynamicPropertyBase dynamicProperty)
            {
                var hasParameter100 = portation.ConfigurationPortationItems.FirstOrDefault(x => x.Id == 100) != null;
                var movement = portation.ConfigurationPortationItems.FirstOrDefault(x => x.Id == 138) != null;
                // Derives 138 only when the import carries item 100 but no item 138 of its own.
                if (hasParameter100 && !movement)
                {
                    // A non-numeric value for item 100 leaves 138 at its reset default.
                    if (int.TryParse(portation.ConfigurationPortationItems.FirstOrDefault(x => x.Id == 100).Value, out var val))
                    {
                        // Sets the bit at the parsed position: a value of 3 gives 8. C# masks an
                        // int shift count to its low five bits, so 33 gives 2.
                        dynamicProperty.UpdateValue(1 << val);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every property's current value whether or not it was modified, keyed by property
        /// id.
        /// </summary>
        public Result<Dictionary<Int32, Object>> GetCurrentValues()
        {
            var changedValues = new Dictionary<Int32, Object>();
            foreach (DictionaryEntry entry in DynamicProperties)
            {
                if (!(entry.Value is DynamicPropertyBase dynamicProperty)) continue;
                changedValues.Add(dynamicProperty.Id, dynamicProperty.GetValue());
            }

            return Result.Ok(changedValues);
        }

        /// <summary>
        /// Commits each property's current value back into itself, for all DynamicPropertyBase
        /// entries in the table.
        /// </summary>
        public void CommitAll()
        {
            foreach (var dynamicProperty in DynamicProperties.Values.OfType<DynamicPropertyBase>())
            {
                dynamicProperty.CommitValue(dynamicProperty.GetValue());
            }
        }
    }
}
