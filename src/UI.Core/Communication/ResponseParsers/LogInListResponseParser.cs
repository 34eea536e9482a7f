/*
 * Converts each byte array of a login list into a ulong read from its first eight bytes, keeping
 * input order; an empty sequence gives an empty collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UI.Core.Communication.ResponseParsers
{
    public class LogInListResponseParser : ILogInListResponseParser
    {
        public ICollection<ulong> ParseIds(IEnumerable<byte[]> ids)
        {
            var parsedIds = new Collection<ulong>();

            foreach (var id in ids)
            {
                parsedIds.Add(SerialPortWrapper.EndianBitConverter.ToUInt64(id, 0));
            }

            return parsedIds;
        }
    }
}
