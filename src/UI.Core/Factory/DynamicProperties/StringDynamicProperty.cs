/*
 * Text property with length limits. A null default is stored as an empty string. The limits are
 * only held here and are not checked.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public sealed class StringDynamicProperty : DynamicProperty<string>
    {
        public StringDynamicProperty(string defaultValue, int minLength, int maxLength)
        {
            DefaultValue = defaultValue ?? string.Empty;
            MinLength = minLength;
            MaxLength = maxLength;
        }

        public int MinLength { get; }

        public int MaxLength { get; }
    }
}
