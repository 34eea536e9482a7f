/*
 * Builds the full byte frame of one advanced-protocol request in the constructor and keeps it in
 * Bytes. It also keeps the request id, timeout and expected response id that a sender needs to
 * match and time the reply.
 */
using System.Linq;
using SerialPortWrapper;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;
using ResponseId = UI.Core.Helpers.Enums.AdvancedCommand.ResponseId;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// One advanced-protocol frame: protocol id (4) request id (4) command id (2) payload length (2) payload
    /// CRC16 (2), the CRC taken over request id..payload; all big-endian.
    /// </summary>
    public sealed class AdvancedCommand : ICommand
    {
        public AdvancedCommand(uint protocolId, uint requestId, CommandId commandId, byte[] payload, int timeoutOverride, ResponseId expectedResponseId)
        {
            ProtocolId = protocolId;
            RequestId = requestId;
            TimeoutOverride = timeoutOverride;
            ExpectedResponseId = expectedResponseId;

            // The length field counts payload bytes only, so an empty payload writes 0 here.
            var body = EndianBitConverter.GetBytes(requestId)
                .Concat(EndianBitConverter.GetBytes((ushort)commandId))
                .Concat(EndianBitConverter.GetBytes((ushort)payload.Length))
                .Concat(payload)
                .ToArray();
            // The CRC covers the body only, so the leading protocol id is outside the checksum; an
            // empty payload gives a 4+4+2+2+0+2 = 16 byte frame.
            Bytes = EndianBitConverter.GetBytes(protocolId).Concat(body).Concat(EndianBitConverter.GetBytes(Crc16.ComputeChecksum(body))).ToArray();
        }

        public uint ProtocolId { get; }

        public uint RequestId { get; }

        public int TimeoutOverride { get; }

        public ResponseId ExpectedResponseId { get; }

        public byte[] Bytes { get; }
    }
}
