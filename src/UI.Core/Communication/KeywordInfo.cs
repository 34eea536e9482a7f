/*
 * Turns the five comma-separated fields of a security-status reply into flags and a retry count.
 */
using System;

namespace UI.Core.Communication
{
    public sealed class KeywordInfo
    {
        public bool ResultSuccess { get; set; }
        public bool IsSecured { get; set; }
        public bool IsAuthorized { get; set; }
        public bool IsLocked { get; set; }
        public int RetryLeft { get; set; }

        public KeywordInfo(string[] strings)
        {
            // Any count other than exactly five throws; a null array throws before this check.
            if (strings.Length != 5)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Each flag is true only for the exact text "1"; "01" or " 1" read as false.
            ResultSuccess = string.Equals(strings[0], "1", StringComparison.Ordinal);
            IsSecured = string.Equals(strings[1], "1", StringComparison.Ordinal);
            IsAuthorized = string.Equals(strings[2], "1", StringComparison.Ordinal);
            IsLocked = string.Equals(strings[3], "1", StringComparison.Ordinal);
            // A non-numeric count leaves RetryLeft at 0.
            if (int.TryParse(strings[4], out var v))
            {
                RetryLeft = v;
            }
        }
    }
}
