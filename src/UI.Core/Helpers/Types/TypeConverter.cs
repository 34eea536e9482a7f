/*
 * Converts a value to a target type. Null and values already of that type pass through unchanged.
 * Others go through Convert.ChangeType with the invariant culture, so "1.5" becomes 1.5 whatever
 * the user's locale.
 */
using System;
using System.Globalization;

namespace UI.Core.Helpers.Types
{
    public static class TypeConverter
    {
        public static object Convert(Type type, object value)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
