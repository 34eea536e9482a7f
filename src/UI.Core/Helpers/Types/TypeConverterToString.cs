/*
 * Turns any value into culture-independent text, so 1.5 is always written with a dot.
 */
using System;
using System.Globalization;

namespace UI.Core.Helpers.Types
{
    public static class TypeConverterToString
    {
        public static string ConvertValue(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
