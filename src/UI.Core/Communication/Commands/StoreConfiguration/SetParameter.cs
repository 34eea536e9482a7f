/*
 * Turns a parameter id and value into "id:value" text using the invariant culture, so 3 and 1.5
 * give "3:1.5" on every machine.
 */
using System.Globalization;

namespace UI.Core.Communication.Commands.StoreConfiguration
{
    public sealed class SetParameter
    {
        private readonly string _text;

        public SetParameter(int id, object value)
        {
            _text = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", id, value);
        }

        public string CommandText => _text;
    }
}
