/*
 * Splits a raw advanced-protocol frame into fixed header fields, a variable payload and a trailing
 * CRC, and checks that CRC on demand. The header bytes are copied once in the constructor, and the
 * id, length and CRC properties decode those copies on every access.
 */
using System;
using System.Linq;
using UI.Core.Helpers.Enums;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public sealed class AdvancedResponse : IAdvancedResponse
    {
        readonly byte[] _protocolIdBytes = new byte[4];
        readonly byte[] _requestIdBytes = new byte[4];
        readonly byte[] _responseIdBytes = new byte[2];
        readonly byte[] _payloadLengthBytes = new byte[2];
        readonly byte[] _crcBytes = new byte[2];

        public byte[] Binary { get; }
        public AdvancedCommand.ResponseId ResponseId => (AdvancedCommand.ResponseId)EndianBitConverter.ToUInt16(_responseIdBytes, 0);
        public ushort PayloadLength => EndianBitConverter.ToUInt16(_payloadLengthBytes, 0);
        public byte[] Payload { get; }
        public ushort Crc => EndianBitConverter.ToUInt16(_crcBytes, 0);
        public bool IsValid
        {
            get
            {
                var crcGiven = Crc;
                // The protocol id bytes are left out of the checksum; only the request id,
                // response id, length and payload are covered.
                var crcComputed = Crc16.ComputeChecksum(_requestIdBytes.Concat(_responseIdBytes).Concat(_payloadLengthBytes).Concat(Payload).ToArray());
                return crcGiven == crcComputed;
            }
        }

        /// <summary>
        /// Layout: 0–3 protocol id, 4–7 request id, 8–9 response id, 10–11 payload length, then the
        /// payload from offset 12, with the CRC in the last two bytes. A 3-byte payload gives a
        /// 17-byte frame: payload at 12–14 and CRC at 15–16.
        /// </summary>
        public AdvancedResponse(byte[] binary)
        {
            Binary = binary;
            Buffer.BlockCopy(binary, 0, _protocolIdBytes, 0, _protocolIdBytes.Length);
            Buffer.BlockCopy(binary, 4, _requestIdBytes, 0, _requestIdBytes.Length);
            Buffer.BlockCopy(binary, 8, _responseIdBytes, 0, _responseIdBytes.Length);
            // The length bytes must be copied before this point, because PayloadLength sizes the
            // payload array from them.
            Buffer.BlockCopy(binary, 10, _payloadLengthBytes, 0, _payloadLengthBytes.Length);
            Payload = new byte[PayloadLength];
            Buffer.BlockCopy(binary, 12, Payload, 0, Payload.Length);
            Buffer.BlockCopy(binary, binary.Length - 2, _crcBytes, 0, _crcBytes.Length);
        }
    }
}
