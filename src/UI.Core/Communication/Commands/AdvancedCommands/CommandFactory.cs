/*
 * Creates advanced commands stamped with the protocol id of the current protocol version and a
 * fresh request id. The version starts at 1.0, and any later command uses whatever
 * UpdateProtocolVersion last set. Request ids come from one counter shared by every command this
 * factory creates.
 */
using System;
using System.Threading;
using Configurator.Shared.Functional;
using UI.Core.Conventions;
using CommandId = UI.Core.Helpers.Enums.AdvancedCommand.CommandId;
using ResponseId = UI.Core.Helpers.Enums.AdvancedCommand.ResponseId;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// Builds advanced commands for the device's protocol version.
    /// </summary>
    public sealed class CommandFactory
    {
        private Version _protocolVersion = new Version(1, 0);
        private StatusProtocolFeatures _statusProtocolFeatures;
        /// <summary>
        /// Raised with Interlocked, so concurrent callers each get their own id; the first command
        /// gets 1.
        /// </summary>
        private int _requestId;

        public void UpdateProtocolVersion(Version protocolVersion) => _protocolVersion = protocolVersion;

        public void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures) => _statusProtocolFeatures = statusProtocolFeatures;

        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, int timeoutOverride = 0, ResponseId expectedResponseId = ResponseId.Ack) =>
            CreateCommand(commandId, Array.Empty<byte>(), timeoutOverride, expectedResponseId);

        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, byte[] payload, int timeoutOverride = 0, ResponseId expectedResponseId = ResponseId.Ack)
        {
            // Puts Major in the high 16 bits and Minor in the low 16: version 1.0 gives
            // 0x00010000, and 2.3 gives 0x00020003.
            var protocolId = (uint)((_protocolVersion.Major << 16) | _protocolVersion.Minor);
            var requestId = (uint)Interlocked.Increment(ref _requestId);
            // A null payload is sent as an empty one, and the command converts implicitly into a
            // Maybe that holds it.
            return new AdvancedCommand(protocolId, requestId, commandId, payload ?? Array.Empty<byte>(), timeoutOverride, expectedResponseId);
        }
    }
}
