/*
 * Holds any value exactly as given; ConvertValue performs no conversion.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public sealed class ObjectDynamicProperty : DynamicProperty<object>
    {
        protected override object ConvertValue(object value) => value;
    }
}
