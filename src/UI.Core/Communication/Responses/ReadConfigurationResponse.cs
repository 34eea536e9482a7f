/*
 * Parses a configuration read reply of the form "<TAG>", parameter rows, "<TAG>:count". The
 * parameter rows are kept only if their number matches the trailing count.
 */
using System.Collections.Generic;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    public static class ReadConfigurationResponse
    {
        public static Maybe<List<ResponseValue>> GetResponseValues(Response responseBase)
        {
            // The first '<'...'>' pair bounds the leading status tag; if neither character
            // appears, both indices are -1 and the check rejects the text.
            var beginParamStatusIndex = responseBase.Text.IndexOf('<');
            var endParamStatusIndex = responseBase.Text.IndexOf('>');

            if (endParamStatusIndex <= beginParamStatusIndex)
            {
                return null;
            }

            var beginCountStatusIndex = responseBase.Text.LastIndexOf('<');
            var endCountStatusIndex = responseBase.Text.LastIndexOf('>');

            if (endCountStatusIndex <= beginCountStatusIndex)
            {
                return null;
            }

            // The count sits between the last colon in the text and the next carriage return, so
            // the reply must end its count with '\r'.
            var beginCountIndex = responseBase.Text.LastIndexOf(':');
            var endCountIndex = beginCountIndex < 0 ? -1 : responseBase.Text.IndexOf('\r', beginCountIndex);
            if (endCountIndex <= beginCountIndex)
            {
                return null;
            }

            // The last tag must start after the first tag ends; a reply with only one tag is
            // rejected.
            if (beginCountStatusIndex <= endParamStatusIndex)
            {
                return null;
            }

            // For "<P>\r101:abc\r102:5\r<C>:2\r" this reads "2", and the parameter text is
            // "\r101:abc\r102:5\r".
            var countStr = responseBase.Text.Substring(beginCountIndex + 1, endCountIndex - beginCountIndex - 1);
            if (!int.TryParse(countStr, out var count))
            {
                return null;
            }

            var paramStr = responseBase.Text.Substring(endParamStatusIndex + 1, beginCountStatusIndex - endParamStatusIndex - 1);
            var rows = paramStr.Split(new[] { '\r' }, System.StringSplitOptions.RemoveEmptyEntries);

            var items = new List<ResponseValue>();

            foreach (var row in rows)
            {
                var index = row.IndexOf(':', 0);

                // Rows without a colon, or starting with one, are dropped, so they make the count
                // check fail.
                if (index < 1) continue;

                var key = row.Substring(0, index);
                var value = row.Substring(index + 1);

                items.Add(new ResponseValue(key, value));
            }

            // A mismatch means a truncated or garbled reply, and the whole result is discarded.
            if (items.Count != count)
                return null;

            return items;
        }
    }
}
