/*
 * Generic numeric base that turns the decimal bounds of a definition into limits of the value
 * type. An empty default becomes zero; otherwise the text goes through ConvertValue using the
 * invariant culture. decimal.MinValue and decimal.MaxValue map to the type's own minimum and
 * maximum. Other bounds saturate, so 1000 for a byte becomes 255.
 */
using System.Numerics;

namespace UI.Core.Factory.DynamicProperties
{
    public abstract class NumericDynamicProperty<T> : DynamicProperty<T>
        where T : struct, INumber<T>, IMinMaxValue<T>
    {
        private T _minValue;
        private T _maxValue;

        protected NumericDynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
        {
            DefaultValue = string.IsNullOrEmpty(defaultValue) ? T.Zero : ConvertValue(defaultValue);
            Increment = increment;
            MinValue = min == decimal.MinValue ? T.MinValue : T.CreateSaturating(min);
            MaxValue = max == decimal.MaxValue ? T.MaxValue : T.CreateSaturating(max);
            FontSize = fontSize;
        }

        public decimal Increment { get; }

        public int FontSize { get; }

        public T MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }

        public T MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }
    }
}
