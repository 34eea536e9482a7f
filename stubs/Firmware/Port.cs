// Stand-in for Jalterex.FirmwareUpdater (outside library): the bootloader talk over the serial port.
// Text lines, 115200 baud; every request is ASCII starting with '.' (never 0x00, which starts binary frames) and ends "\r";
// every answer ends "\r". Lines that do not start with the awaited answer's tag are skipped.
//   .run_uart_boot_mode?               -> <UPDATEFWST>:<digit>        0 ready, 1 FOTA running, 2 no SD card, 3 another port running, 4 no free space
//   .fw_info?                          -> <FWINFO>:<imei>,<firmware version>,<device id>
//   .fw_start:<version>,<size>,<chip>  -> <FWSTART>:1   (0: refused)  starts a transfer of <size> image bytes for <chip>: MAIN or BLUENRG
//   .fw_chunk:<index>,<hex bytes>      -> <FWCHUNK>:<index>,1   (0: refused)  index from 0, in order, at most 128 bytes
//   .fw_end                            -> <FWEND>:1     (0: refused)  1 only when exactly <size> bytes came; <chip> then runs <version>
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Firmware.Update;

namespace Jalterex.Firmware.Update
{
    public static class BootloaderProtocol
    {
        public const int ChunkSize = 128;
        public const int DefaultTimeout = 3000;
        public const string InfoRequest = ".fw_info?";
        public const string InfoAnswer = "<FWINFO>:";
        public const string StartRequest = ".fw_start:";
        public const string StartAnswer = "<FWSTART>:";
        public const string ChunkRequest = ".fw_chunk:";
        public const string ChunkAnswer = "<FWCHUNK>:";
        public const string EndRequest = ".fw_end";
        public const string EndAnswer = "<FWEND>:";
    }
}

namespace Jalterex.FirmwareUpdater
{
    public enum DeviceType
    {
        Fmb
    }

    public interface IPort
    {
        string Address { get; }

        void Open();

        void Close();

        // Sends the request and returns what follows the answer tag, or null when no answer came in time.
        Task<string> RequestAsync(string request, string answerTag, int timeout, CancellationToken cancellationToken);
    }

    public sealed class PortFactory
    {
        public static PortFactory Default { get; } = new PortFactory();

        // Every device type talks the same bootloader lines here.
        public IPort Create(string address, DeviceType deviceType) => new SerialBootloaderPort(address);
    }

    internal sealed class SerialBootloaderPort : IPort
    {
        private SerialPort _port;

        public SerialBootloaderPort(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public void Open()
        {
            if (_port != null)
            {
                return;
            }

            try
            {
                _port = new SerialPort(Address, 115200);
                _port.Open();
            }
            catch (Exception e)
            {
                Close();
                throw new DeviceNotConnectedException(Address, e);
            }
        }

        public void Close()
        {
            _port?.Dispose();
            _port = null;
        }

        public async Task<string> RequestAsync(string request, string answerTag, int timeout, CancellationToken cancellationToken)
        {
            if (_port == null)
            {
                throw new DeviceNotConnectedException(Address);
            }

            _port.DiscardInBuffer();
            var bytes = Encoding.ASCII.GetBytes(request + "\r");
            _port.Write(bytes, 0, bytes.Length);

            var deadline = DateTime.UtcNow.AddMilliseconds(timeout > 0 ? timeout : BootloaderProtocol.DefaultTimeout);
            var line = new StringBuilder();
            while (DateTime.UtcNow < deadline)
            {
                while (_port.BytesToRead > 0)
                {
                    var c = (char)_port.ReadByte();
                    if (c != '\r')
                    {
                        line.Append(c);
                        continue;
                    }

                    var text = line.ToString().Trim();
                    line.Clear();
                    if (text.StartsWith(answerTag, StringComparison.Ordinal))
                    {
                        return text.Substring(answerTag.Length);
                    }
                }

                await Task.Delay(5, cancellationToken).ConfigureAwait(false);
            }

            return null;
        }
    }
}
