/*
 * Two sets of 16-bit ids of the binary protocol: the commands the application sends and the
 * response kinds the device returns. Command ids are grouped in hex blocks such as 0x0010–0x0019
 * and 0x0020–0x002B, with the numbers between blocks unassigned. RecordsCount answers carry two
 * 4-byte counts.
 */
namespace UI.Core.Helpers.Enums
{
    /// <summary>
    /// Identifiers of the advanced (binary) protocol: what a command asks and what the device answers.
    /// </summary>
    public static class AdvancedCommand
    {
        /// <summary>
        /// Command ids; ResponseId reuses some of the same numbers, for example 0x0001 is both
        /// GetInfo and Ack, so a raw number only has meaning together with its set.
        /// </summary>
        public enum CommandId : ushort
        {
            GetInfo = 0x0001,
            GetRecords = 0x0002,
            DeleteRecords = 0x0003,
            RecordsReady = 0x0004,
            GetStatusData = 0x0010,
            GetExtendedStatusData = 0x0011,
            RequestIoInfo = 0x0012,
            RequestObdInfo = 0x0013,
            RequestLvcanInfo = 0x0014,
            LastReceivedData = 0x0015,
            RequestLlsFuelIds = 0x0016,
            RequestDallasTemperatureIds = 0x0017,
            CheckTsmConnection = 0x0018,
            RequestLvCanProgramNumbers = 0x0019,
            ResetSentTrafficData = 0x0020,
            ResetReceivedTrafficData = 0x0021,
            ResetSentSmsData = 0x0022,
            ResetReceivedSmsData = 0x0023,
            FormatSdCard = 0x0024,
            ResetSpecId = 0x0025,
            GetIccidBindingStatus = 0x0026,
            BindIccid = 0x0027,
            UnlockIccid = 0x0028,
            FirmwareFileManagement = 0x0029,
            FileManagement = 0x002A,
            FileDataPacket = 0x002B,
            SetDoutState = 0x0030,
            ConnectToLock = 0x0031,
            UpdateLockStatus = 0x0032,
            UnlockLock = 0x0033,
            LockPasswordChange = 0x0034,
            StartAccCapture = 0x0040,
            StopAccCapture = 0x0041,
            UploadAcc = 0x0042,
            BleScan = 0x0050,
            BleServices = 0x0051,
            RequestLoginListIds = 0x0060,
        }

        public enum ResponseId : ushort
        {
            Ack = 0x0001,
            Nack = 0x0002,
            Timeout = 0x0003,
            Info = 0x0004,
            Records = 0x0005,
            RecordsCount = 0x0006,
            ProgramNumber = 0x0007,
            LoginIDListSend = 0x0008,
            /// <summary>
            /// An alias: LoginListIds and LoginIDListSend share the value 0x0008, so both name one
            /// response and ToString may print either name.
            /// </summary>
            LoginListIds = LoginIDListSend,
            CertificateExistence = 0x0009,
            FileManagementRequestResponse = 0x000A,
            FileManagementDownloadAckResponse = 0x000B,
            FileManagementDownloadChunkResponse = 0x000C,
        }
    }
}
