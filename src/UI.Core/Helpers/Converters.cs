/*
 * Parses hex text into bytes. It returns null instead of throwing when the text has odd length or
 * non-hex characters.
 */
using System;

namespace UI.Core.Helpers
{
    public static class Converters
    {
        public static byte[] StringToByteArray(string hex)
        {
            try
            {
                return Convert.FromHexString(hex);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
