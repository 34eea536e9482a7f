/*
 * Represents the outcome of a firmware update as one FirmwareUpdateResultType value, created only
 * through the named factory methods. Only Ok counts as success. Every other kind is a separate
 * failure reason, which callers tell apart by Type, and ToString prints the kind's name.
 */
namespace UI.Core.Communication.Models
{
    /// <summary>
    /// Member names double as ToString output, so renaming a member changes any text built from a
    /// result.
    /// </summary>
    public enum FirmwareUpdateResultType
    {
        /// <summary>
        /// Ok is first and therefore 0, so a default value of this enum reads as success.
        /// </summary>
        Ok,
        UpdateFailed,
        FotaRunning,
        NoSdCard,
        AnotherPortRunning,
        NoFreeSpace,
        InvalidFw,
        InvalidImei,
        Cancelled,
        FwNotMatch,
        FwUpdateNotAllowed,
        FwUpdateMustBeExtended,
        NotAcceptedVersion,
        NotAcceptedDeviceId,
        NotAcceptedSpecId,
        NotAcceptedUnknown
    }

    public sealed class FirmwareUpdateResult
    {
        /// <summary>
        /// The constructor is private, so each result comes from a factory, and each factory maps
        /// to exactly one kind.
        /// </summary>
        private FirmwareUpdateResult(FirmwareUpdateResultType type)
        {
            Type = type;
        }

        public FirmwareUpdateResultType Type { get; }
        /// <summary>
        /// Derived rather than stored, so it always agrees with Type.
        /// </summary>
        public bool IsSuccess => Type == FirmwareUpdateResultType.Ok;

        /// <summary>
        /// Each call allocates a new instance, so compare results by Type or IsSuccess; two results
        /// of the same kind are different references.
        /// </summary>
        public static FirmwareUpdateResult Ok() => new FirmwareUpdateResult(FirmwareUpdateResultType.Ok);
        public static FirmwareUpdateResult UpdateFailed() => new FirmwareUpdateResult(FirmwareUpdateResultType.UpdateFailed);
        public static FirmwareUpdateResult FotaRunning() => new FirmwareUpdateResult(FirmwareUpdateResultType.FotaRunning);
        public static FirmwareUpdateResult NoSdCard() => new FirmwareUpdateResult(FirmwareUpdateResultType.NoSdCard);
        public static FirmwareUpdateResult AnotherPortRunning() => new FirmwareUpdateResult(FirmwareUpdateResultType.AnotherPortRunning);
        public static FirmwareUpdateResult NoFreeSpace() => new FirmwareUpdateResult(FirmwareUpdateResultType.NoFreeSpace);
        public static FirmwareUpdateResult InvalidFw() => new FirmwareUpdateResult(FirmwareUpdateResultType.InvalidFw);
        public static FirmwareUpdateResult InvalidImei() => new FirmwareUpdateResult(FirmwareUpdateResultType.InvalidImei);
        public static FirmwareUpdateResult Cancelled() => new FirmwareUpdateResult(FirmwareUpdateResultType.Cancelled);
        public static FirmwareUpdateResult FwNotMatch() => new FirmwareUpdateResult(FirmwareUpdateResultType.FwNotMatch);
        public static FirmwareUpdateResult FwUpdateNotAllowed() => new FirmwareUpdateResult(FirmwareUpdateResultType.FwUpdateNotAllowed);
        public static FirmwareUpdateResult FwUpdateMustBeExtended() => new FirmwareUpdateResult(FirmwareUpdateResultType.FwUpdateMustBeExtended);
        public static FirmwareUpdateResult NotAcceptedVersion() => new FirmwareUpdateResult(FirmwareUpdateResultType.NotAcceptedVersion);
        public static FirmwareUpdateResult NotAcceptedDeviceId() => new FirmwareUpdateResult(FirmwareUpdateResultType.NotAcceptedDeviceId);
        public static FirmwareUpdateResult NotAcceptedSpecId() => new FirmwareUpdateResult(FirmwareUpdateResultType.NotAcceptedSpecId);
        public static FirmwareUpdateResult NotAcceptedUnknown() => new FirmwareUpdateResult(FirmwareUpdateResultType.NotAcceptedUnknown);

        public override string ToString() => Type.ToString();
    }
}
