/*
 * Status queries and counter resets exposed to the UI: raw ResponseValue lists for internal,
 * extended, IO, OBD and LVCAN status, plus LvCan program numbers, sensor ids, SD formatting, a TSM
 * connection check and single-parameter reads.
 */
using Configurator.Shared.Functional;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.Helpers.Enums;

namespace UI.Core
{
    public interface IInternalStatus
    {
        Task<Result> OnResetReceivedSms(CancellationToken cancellationToken);

        Task<Result> OnResetSentSms(CancellationToken cancellationToken);

        Task<Result> OnResetReceivedData(CancellationToken cancellationToken);

        Task<Result> OnResetSentData(CancellationToken cancellationToken);

        Task<Result<List<SerialPortWrapper.ResponseValue>>> OnGetInternalStatus(CancellationToken cancellationToken);

        /// <summary>
        /// Returns one ExtendedStatusDataGroups group per call.
        /// </summary>
        Task<Result<List<SerialPortWrapper.ResponseValue>>> OnGetExtendedStatusGroup(ExtendedStatusDataGroups extendedStatusDataGroup, CancellationToken cancellationToken);
        Task<Result<List<SerialPortWrapper.ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken);

        Task<Result<List<SerialPortWrapper.ResponseValue>>> OnGetObdStatus(CancellationToken cancellationToken);

        Task<Result<List<SerialPortWrapper.ResponseValue>>> OnGetLvcanStatus(CancellationToken cancellationToken);

        Task<Result<List<ushort>>> OnGetLvCanProgramNumbers(CancellationToken cancellationToken);

        /// <summary>
        /// Takes no IDeviceFeatures, unlike IConnectionManager.FormatMicroSd.
        /// </summary>
        Task<Result> OnFormatMicroSd(CancellationToken cancellationToken);

        Task<Result<byte[]>> GetSenorsIds(SensorType sensorType, CancellationToken cancellationToken);

        Task<Result> OnCheckTsmConnection(CancellationToken cancellationToken);

        /// <summary>
        /// Returns the full AdvancedResponse for one parameter id.
        /// </summary>
        Task<Result<AdvancedResponse>> GetSingleParameterData(DeviceStatusParameterId parameterId, CancellationToken cancellationToken);
    }
}
