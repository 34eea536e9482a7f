// Stand-in for Jalterex.FirmwareUpdater (outside library): reading the device, validating the container and flashing it
// over the bootloader lines described in Port.cs.
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware;
using Jalterex.Firmware.BlueNrg;
using Jalterex.Firmware.Reader;
using Jalterex.Firmware.Update;
using Jalterex.FirmwareUpdater.Events;

namespace Jalterex.FirmwareUpdater
{
    public sealed class Device
    {
        public Device(string imei, string firmwareVersion, string deviceId)
        {
            IMEI = imei;
            FirmwareVersion = firmwareVersion;
            DeviceId = deviceId;
        }

        public string IMEI { get; }
        public string FirmwareVersion { get; }
        public string DeviceId { get; }

        internal static Device Parse(string answer)
        {
            var fields = answer?.Split(',');
            return fields?.Length == 3 ? new Device(fields[0], fields[1], fields[2]) : null;
        }
    }

    public static class DeviceInfoAsyncOperator
    {
        public static async Task<Device> DeviceInfoAsync(IPort port, int timeout, CancellationToken cancellationToken)
        {
            port.Open();
            try
            {
                var answer = await port.RequestAsync(BootloaderProtocol.InfoRequest, BootloaderProtocol.InfoAnswer, timeout, cancellationToken)
                    .ConfigureAwait(false);
                return Device.Parse(answer) ?? throw new DeviceNotConnectedException(port.Address);
            }
            finally
            {
                port.Close();
            }
        }
    }

    public static class ValidateVersionOperator
    {
        public static Task ValidateVersionAsync(IPort port, Device device, FrameContainer container, int timeout, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new ValidateVersionException(ValidateVersionError.Cancelled);
            }

            if (new BlueNrgValidator(container.Image.Array).ValidateFile())
            {
                throw new ValidateVersionException(ValidateVersionError.FwNotMatch);
            }

            if (container.DeviceId != device.DeviceId)
            {
                throw new ValidateVersionException(ValidateVersionError.NotAcceptedDeviceId);
            }

            if (container.Version == device.FirmwareVersion)
            {
                throw new ValidateVersionException(ValidateVersionError.NotAcceptedVersion);
            }

            return Task.CompletedTask;
        }
    }

    public static class FlashAsyncOperator
    {
        public static async Task FlashAsync(IPort port, string filePath, FrameContainer container, FlashOperationEvents events,
            int timeout, CancellationToken cancellationToken, FlashType flashType)
        {
            var image = container.Image;
            var count = (image.Count + BootloaderProtocol.ChunkSize - 1) / BootloaderProtocol.ChunkSize;
            try
            {
                port.Open();
                var chip = flashType == FlashType.Stm ? ContainerHeader.BlueNrgTarget : "MAIN";
                await ExpectAsync(port, $"{BootloaderProtocol.StartRequest}{container.Version},{image.Count},{chip}", BootloaderProtocol.StartAnswer, "1", timeout, cancellationToken);
                events.Raise(new FlashOperationCompletedEventArgs(FlashOperationState.UartModeStarted));
                events.Raise(new FlashOperationStartEventArgs(FlashOperationState.FlashingStarted));

                for (var index = 0; index < count; index++)
                {
                    var offset = index * BootloaderProtocol.ChunkSize;
                    var hex = Convert.ToHexString(image.Array, image.Offset + offset, Math.Min(BootloaderProtocol.ChunkSize, image.Count - offset));
                    await ExpectAsync(port, $"{BootloaderProtocol.ChunkRequest}{index},{hex}", BootloaderProtocol.ChunkAnswer, $"{index},1", timeout, cancellationToken);
                    events.Raise(new FlashOperationProgressEventArgs(FlashOperationState.UartModeTransmit, index + 1, count));
                }

                await ExpectAsync(port, BootloaderProtocol.EndRequest, BootloaderProtocol.EndAnswer, "1", timeout, cancellationToken);
                events.Raise(new FlashOperationCompletedEventArgs(FlashOperationState.FlashingCompleted));

                events.Raise(new FlashOperationStartEventArgs(FlashOperationState.UartModeFinished));
                var device = Device.Parse(await port.RequestAsync(BootloaderProtocol.InfoRequest, BootloaderProtocol.InfoAnswer, timeout, cancellationToken));
                // A BlueNRG (Stm) image goes to the Bluetooth chip: the main firmware version does not show it.
                if (device == null || (flashType == FlashType.Default && device.FirmwareVersion != container.Version))
                {
                    throw new FlashOperationFailedException($"The device does not run {filePath} after flashing.");
                }

                events.Raise(new FlashOperationCompletedEventArgs(FlashOperationState.UartModeFinished));
            }
            catch (DeviceNotConnectedException e)
            {
                throw new FlashOperationFailedException(e.Message);
            }
            finally
            {
                port.Close();
            }
        }

        private static async Task ExpectAsync(IPort port, string request, string answerTag, string accepted, int timeout, CancellationToken cancellationToken)
        {
            var answer = await port.RequestAsync(request, answerTag, timeout, cancellationToken).ConfigureAwait(false);
            if (answer != accepted)
            {
                throw new FlashOperationFailedException(answer == null ? $"No answer to {answerTag}" : $"The device refused: {answerTag}{answer}");
            }
        }
    }

    public enum FlashType
    {
        Default,
        Stm
    }

    public enum ValidateVersionError
    {
        Cancelled,
        InvalidImei,
        FwNotMatch,
        FwUpdateNotAllowed,
        FwUpdateMustBeExtended,
        NotAcceptedVersion,
        NotAcceptedDeviceId,
        NotAcceptedSpecId,
        NotAccepted
    }

    public sealed class ValidateVersionException : Exception
    {
        public ValidateVersionException(ValidateVersionError error)
            : base($"Firmware version not accepted: {error}")
        {
            Error = error;
        }

        public ValidateVersionError Error { get; }
    }

    public sealed class FlashOperationFailedException : Exception
    {
        public FlashOperationFailedException(string message)
            : base(message)
        {
        }
    }

    public sealed class DeviceNotConnectedException : Exception
    {
        public DeviceNotConnectedException(string address, Exception innerException = null)
            : base($"No device answers on {address}.", innerException)
        {
        }
    }
}
