using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Models
{
    /// <summary>
    /// Status transfer data container with ack and nack params.
    /// </summary>
    public class StatusTransferArgs
    {
        /// <summary>
        /// Request ID.
        /// </summary>
        public AdvancedCommand.CommandId RequestId { get; set; }

        /// <summary>
        /// Response ACK ID.
        /// </summary>
        public AdvancedCommand.ResponseId ResponseAckId { get; set; }

        /// <summary>
        /// Response NACK ID.
        /// </summary>
        public AdvancedCommand.ResponseId ResponseNackId { get; set; }

        /// <summary>
        /// Request message payload.
        /// </summary>
        public byte[] PayloadBytes { get; set; }

        /// <summary>
        /// Response timeout
        /// </summary>
        public int ResponseTimeout { get; set; }
    }
}
