/*
 * Integer property that can show its value in another unit through an optional converter.
 * ConvertedValue reads and writes through that converter; for example, Value 120 shows as 2 with
 * the minutes converter, and entering 3 stores 180. OnValueChanged also raises ConvertedValue so
 * views bound to either property refresh.
 */
using UI.Core.Converters.ConfigurationConverters;

namespace UI.Core.Factory.DynamicProperties
{
    public sealed class Int32DynamicProperty : NumericDynamicProperty<int>
    {
        public Int32DynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }

        public IntToMinutesConverter Converter { get; set; }

        public int ConvertedValue
        {
            get => Converter == null ? Value : Converter.Convert(Value);
            set => Value = Converter == null ? value : Converter.ConvertBack(value);
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            OnPropertyChanged(nameof(ConvertedValue));
        }
    }
}
