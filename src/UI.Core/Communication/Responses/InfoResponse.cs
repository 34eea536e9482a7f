/*
 * Extracts device information from a multi-row info reply and finds the Bluetooth firmware version
 * text.
 */
using System.Collections.Generic;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    public static class InfoResponse
    {
        private const string RowStart = "cfg_info:";
        private const string BlueNrgStart = "Code Version:";
        public static Maybe<DeviceInfo> GetResponseValues(Response responseBase)
        {
            var rows = responseBase.Text.Split(new[] { '\r' }, System.StringSplitOptions.RemoveEmptyEntries);

            // Fewer than two rows is treated as no reply.
            if (rows.Length < 2) return null;

            var items = new List<ResponseValue>();
            foreach (var row in rows)
            {
                if (!row.StartsWith(RowStart, System.StringComparison.Ordinal)) continue;

                // "cfg_info:5:READY" gives key "5" and value "READY"; only the first colon after
                // the prefix splits, so values may contain colons.
                string targetRow = row.Substring(RowStart.Length);
                int separatorIndex = targetRow.IndexOf(":", 0);
                // Rows whose key would be empty are skipped.
                if (separatorIndex < 1) continue;
                var key = targetRow.Substring(0, separatorIndex);
                var value= targetRow.Substring(separatorIndex + 1);
                if (string.IsNullOrEmpty(key))
                    continue;
                items.Add(new ResponseValue(key, value));
            }

            var info = new DeviceInfo(items);
            // Rejected unless both SIM statuses were present.
            return info.Valid ? info : null;
        }

        /// <summary>
        /// Returns the text after "Code Version:" in the first row containing it, including any
        /// leading space, or an empty string when no row has it.
        /// </summary>
        public static Maybe<string> GetBlueNrgInfo(Response responseBase)
        {
            var rows = responseBase.Text.Split(new[] { '\r' }, System.StringSplitOptions.RemoveEmptyEntries);

            if (rows.Length < 1) return string.Empty;

            foreach (var row in rows)
            {
                if (row.Contains(BlueNrgStart))
                    return row.Substring(row.IndexOf(BlueNrgStart) + BlueNrgStart.Length);
            }

            return string.Empty;
        }
    }
}
