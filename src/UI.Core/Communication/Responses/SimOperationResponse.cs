/*
 * Parses a SIM PIN operation reply from response text into two result fields, returning null when
 * any format check fails.
 */
using System;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    public static class SimOperationResponse
    {
        public static Maybe<SimOperationInfo> GetResponseValues(Response responseBase)
        {
            // Only the first non-empty row is examined.
            var rows = responseBase.Text.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (rows.Length < 1) return null;

            var status = rows[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            // The row must split into exactly two parts, so a ':' inside the result values makes
            // it fail.
            if (status.Length != 2) return null;
            if (!string.Equals(status[0], "<SIMPIN_OP_RESULT>", StringComparison.OrdinalIgnoreCase)) return null;
            var resultArray = status[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (resultArray.Length != 2) return null;
            // For example, "<SIMPIN_OP_RESULT>:a,b\r" gives SimOperationInfo("a", "b").
            return new SimOperationInfo(resultArray[0], resultArray[1]);
        }
    }
}
