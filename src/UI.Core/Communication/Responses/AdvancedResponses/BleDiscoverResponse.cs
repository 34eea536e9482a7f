/*
 * Decodes a BLE discovery payload into a list of id/value pairs by walking consecutive records.
 * Each record is a 2-byte id, a 1-byte type code and the value bytes. The type code is resolved
 * through ByteToValueConverterFactory, which gives either a fixed byte width or, for width 0, a
 * one-byte length prefix.
 */
using System;
using SerialPortWrapper;
using System.Collections.Generic;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    internal static class BleDiscoverResponse
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public static List<ResponseValue> GetValues(AdvancedResponse response, int start = 1)
        {
            var list = new List<ResponseValue>();

            // Example with start 1: id at 1–2, code 4 at 3, four int bytes at 4–7, and the next
            // record begins at 8.
            var currentIndex = start;  // index value 0 is sensor count in response
            var payload = response.Payload;
            var payloadLength = response.PayloadLength;
            
            while (currentIndex < payloadLength)
            {
                var id = EndianBitConverter.ToUInt16(payload, currentIndex);
                currentIndex += 2;
                var typeCode = payload[currentIndex++];
                var converter = ByteToValueConverterFactory.Default.Get(typeCode);
                
                // An unknown type code ends parsing and returns the values decoded so far, since
                // its width cannot be known.
                if (!converter.CanConvert) return list;

                var size = converter.Size;
                
                if (size == 0)
                {
                    // For variable-width types such as code 16, the byte after the type code gives
                    // the data length.
                    size = payload[currentIndex++];
                }

                var data = new byte[size];
                // If a record claims more bytes than the payload holds, BlockCopy throws rather
                // than returning a partial list.
                Buffer.BlockCopy(payload, currentIndex, data, 0, size);
                currentIndex += size;
                var convertedValue = converter.Convert(data);

                Log.Debug($"id: {id}, type: {converter.Type.Name}, bytes: {BitConverter.ToString(data)}, value: {convertedValue}");

                list.Add(new ResponseValue(id, convertedValue));
            }

            return list;
        }
    }
}
