/*
 * Typed base of dynamic properties that holds the current value, a default and a committed
 * snapshot. Setting Value runs the registered dependency callbacks. WasModified compares the
 * current value with the one saved by the last Commit. Untyped input passes through ConvertValue,
 * which subclasses may override.
 */
using System.Collections.Generic;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.DynamicProperties
{
    public abstract class DynamicProperty<T> : DynamicPropertyBase
    {
        private T _value;
        private T _committedValue;

        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value, OnValueChanged);
        }

        public T DefaultValue { get; set; }

        public override bool WasModified => !EqualityComparer<T>.Default.Equals(_value, _committedValue);

        public override object GetValue() => Value;

        public override void UpdateValue(object value) => Value = ConvertValue(value);

        public override void Commit() => _committedValue = Value;

        public override void ResetToDefault() => Value = DefaultValue;

        public override void ResetToDefault(object defaultValue)
        {
            // The default is replaced before the reset, so the new default is the value applied.
            DefaultValue = ConvertValue(defaultValue);
            ResetToDefault();
        }

        protected virtual void OnValueChanged() => NotifyDependencies(_value);

        protected virtual T ConvertValue(object value) => (T)TypeConverter.Convert(typeof(T), value);
    }
}
