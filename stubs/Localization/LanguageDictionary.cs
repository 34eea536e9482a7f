// Stand-in for Jalterex.Wpf.Localization (outside library): no language files ship, so the default text comes back.
using System.Globalization;

namespace Jalterex.Wpf.Localization
{
    public sealed class LanguageDictionary
    {
        public static LanguageDictionary Current { get; } = new LanguageDictionary();

        public string Translate(string key, object[] parameters = null, string defaultValue = null)
        {
            if (defaultValue == null)
            {
                return key;
            }

            return parameters == null ? defaultValue : string.Format(CultureInfo.InvariantCulture, defaultValue, parameters);
        }
    }
}
