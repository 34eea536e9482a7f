/*
 * Combines the device info, security, internal status, Bluetooth, capture and toggle contracts
 * into one interface and adds connection, configuration, firmware update, record reading, reboot,
 * file transfer and lock commands. Many members parallel IConnectionManager methods but take fewer
 * arguments: OnConnectAsyncCommand has no target, and OnStoreConfigurationAsyncCommand has no
 * IDeviceFeatures.
 */
using Configuration.Generator.Shared.XmlModels;
using Configurator.Shared.Functional;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;
using Jalterex.Firmware.Update;
using UI.Core.Communication;
using UI.Core.Communication.Models;
using UI.Core.Conventions;
using UI.Core.Helpers.Enums;
using ConnectionType = SerialPortWrapper.ConnectionType;
using System.IO;

namespace UI.Core
{
    public interface ICommunication : 
        IDeviceInfo,
        ISecurity,
        IInternalStatus,
        IBluetoothDiscoverable,
        ICapture, IToggle
    {
        /// <summary>
        /// Also takes the ConnectionType, which is aliased from SerialPortWrapper.
        /// </summary>
        Task<Result<UI.Core.Communication.DeviceInfo>> OnGetDeviceInfoFromPort(string port, ConnectionType connectionType, CancellationToken cancellationToken);

        /// <summary>
        /// The token comes first, and ignoreInitialization defaults to false.
        /// </summary>
        Task<Result> OnConnectAsyncCommand(CancellationToken cancellationToken, bool ignoreInitialization = false);

        Task<Result> OnDisconnectAsyncCommand(CancellationToken cancellationToken);

        Task<Result<List<SerialPortWrapper.ResponseValue>>> OnReadConfigurationAsyncCommand(CancellationToken cancellationToken);

        /// <summary>
        /// trackItems is an int-keyed map of the same shape that
        /// IConnectionManager.StoreConfiguration writes.
        /// </summary>
        Task<Result> OnStoreConfigurationAsyncCommand(Dictionary<int, object> trackItems, CancellationToken cancellationToken);

        /// <summary>
        /// Takes a Result wrapping the Configuration instead of a bare Configuration, plus the
        /// destination file path.
        /// </summary>
        Task<Result> OnStoreConfigurationToFileAsyncCommand(Result<Configuration.Generator.Shared.XmlModels.Configuration> configurationResult, string filePath, CancellationToken cancellationToken);

        Task<Result> OnResetToDefaultAsyncCommand(CancellationToken token);

        /// <summary>
        /// The only member here returning FirmwareUpdateResult instead of a Result.
        /// </summary>
        Task<FirmwareUpdateResult> UpdateFirmware(FirmwareConfiguration configuration, CancellationToken cancellationToken);

        /// <summary>
        /// Has no IMEI parameter, unlike IConnectionManager.ReadRecords.
        /// </summary>
        Task<Result> OnReadRecordsAsyncCommand(FileInfo fileInfo, CancellationToken cancellationToken, bool canDeleteRecords);

        Task<Result> OnRebootAsyncCommand(CancellationToken cancellationToken);

        Task<Result<System.Collections.Generic.ICollection<ulong>>> GetLoginIds(CancellationToken cancellationToken);

        /// <summary>
        /// For both download and upload, the local file path comes first and the device path
        /// second.
        /// </summary>
        Task<Result> DownloadFileFromDevice(string fileToSavePath, string fileInDevicePath, CancellationToken cancellationToken);

        Task<Result> UploadFileToDevice(string fileToUploadPath, string fileInDevicePath, CancellationToken cancellationToken);

        Task<Result<DeviceFileInfo>> RequestFileInfo(string fileInDevicePath, CancellationToken cancellationToken);

        Task<Result> ExecuteLockCommand(TstLock tstLock, Helpers.Enums.AdvancedCommand.CommandId commandId, CancellationToken cancellationToken);

        Task<Result<string>> OnExecuteDynamicCommand(CancellationToken cancellationToken, StatusTransferArgs args);

        Task<Result> OnEscapeTranspMode(CancellationToken cancellationToken);
    }
}
