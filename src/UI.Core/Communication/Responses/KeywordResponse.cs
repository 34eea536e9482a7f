/*
 * Finds the security-status row tagged "<SECSTAT>" and converts its five fields into a
 * KeywordInfo.
 */
using System;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    public static class KeywordResponse
    {
        public static Maybe<KeywordInfo> GetResponseValues(Response responseBase)
        {
            var rows = responseBase.Text.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (rows.Length < 1) return null;

            foreach (var row in rows)
            {
                // The tag is matched case-insensitively anywhere in the row; the first row that
                // contains it decides the outcome, and later rows are not examined.
                var responseStart = row.IndexOf("<SECSTAT>", StringComparison.OrdinalIgnoreCase);
                if (responseStart >= 0)
                {
                    // 9 is the length of "<SECSTAT>", so "<SECSTAT>1,1,0,0,3" yields "1,1,0,0,3".
                    var statusStart = responseStart + 9;
                    var keywordStatus = row.Substring(statusStart);
                    if (string.IsNullOrEmpty(keywordStatus))
                        return null;

                    // Empty fields are dropped, so "1,,0,0,3" has four parts and is rejected
                    // instead of reaching the throwing constructor.
                    var statusInfo = keywordStatus.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    if (statusInfo.Length != 5)
                        return null;

                    return new KeywordInfo(statusInfo);
                }
            }

            return null;
        }
    }
}
