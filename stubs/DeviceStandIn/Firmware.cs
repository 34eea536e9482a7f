// Stand-in for the tracker's bootloader: answers the firmware lines described in stubs/Firmware/Port.cs.
using System;

namespace DeviceStandIn
{
    partial class Device
    {
        // Answer to ".run_uart_boot_mode?": 0 ready, 1 FOTA running, 2 no SD card, 3 another port running, 4 no free space.
        public int UartBootModeStatus;

        private string _flashVersion;
        private bool _flashBlueNrg;
        private int _flashSize;
        private int _flashReceived;
        private int _flashNextChunk;

        public bool HandleFirmwareText(string line)
        {
            line = line.Trim();
            var colon = line.IndexOf(':');
            var request = colon < 0 ? line : line.Substring(0, colon + 1);
            var fields = colon < 0 ? Array.Empty<string>() : line.Substring(colon + 1).Split(',');
            switch (request)
            {
                case ".run_uart_boot_mode?":
                    SendText($"<UPDATEFWST>:{UartBootModeStatus}\r");
                    return true;

                case ".fw_info?":
                    SendText($"<FWINFO>:{Imei},{FirmwareVersion},{DeviceId}\r");
                    return true;

                case ".fw_start:":
                    var started = fields.Length == 3 && fields[0].Length > 0 && int.TryParse(fields[1], out _flashSize) && _flashSize > 0 &&
                        (fields[2] == "MAIN" || fields[2] == "BLUENRG");
                    _flashVersion = started ? fields[0] : null;
                    _flashBlueNrg = started && fields[2] == "BLUENRG";
                    _flashReceived = 0;
                    _flashNextChunk = 0;
                    SendText($"<FWSTART>:{(started ? 1 : 0)}\r");
                    return true;

                case ".fw_chunk:":
                    var index = fields.Length == 2 && int.TryParse(fields[0], out var i) ? i : -1;
                    // The stub keeps only the decoded length of each chunk and drops its bytes,
                    // unlike a real bootloader, which writes them, so a finished update here
                    // changes nothing but the reported version string.
                    var length = index >= 0 ? ChunkLength(fields[1]) : 0;
                    var accepted = _flashVersion != null && index == _flashNextChunk && length > 0 && _flashReceived + length <= _flashSize;
                    if (accepted)
                    {
                        _flashReceived += length;
                        _flashNextChunk++;
                    }

                    SendText($"<FWCHUNK>:{index},{(accepted ? 1 : 0)}\r");
                    return true;

                case ".fw_end":
                    var complete = _flashVersion != null && _flashReceived == _flashSize;
                    if (complete && _flashBlueNrg)
                    {
                        BlueNrgVersion = _flashVersion;
                    }
                    else if (complete)
                    {
                        FirmwareVersion = _flashVersion;
                    }

                    _flashVersion = null;
                    SendText($"<FWEND>:{(complete ? 1 : 0)}\r");
                    return true;

                default:
                    return false;
            }
        }

        private static int ChunkLength(string hex)
        {
            try
            {
                return Convert.FromHexString(hex).Length;
            }
            catch (FormatException)
            {
                return 0;
            }
        }
    }
}
