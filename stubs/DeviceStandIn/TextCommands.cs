// Stand-in for the GPS tracker (a device): its text protocol (configuration, security, SIM PIN, Bluetooth).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public sealed partial class Device
    {
        private static readonly Dictionary<int, string> DefaultParameters = new Dictionary<int, string>
        {
            { 100, "0" }, { 101, "30" }, { 102, "internet" }, { 138, "1" }, { 141, "0" }, { 2001, "gprs.apn" }, { 2004, "example.net" }, { 2005, "7025" },
        };

        private readonly SortedDictionary<int, string> _parameters = new SortedDictionary<int, string>(DefaultParameters);
        private readonly Dictionary<string, string> _discovered = new Dictionary<string, string>
        {
            { "A1B2C3D4E5F6", "Sensor-1" }, { "0A0B0C0D0E0F", "Beacon-2" },
        };

        private readonly Dictionary<string, string> _paired = new Dictionary<string, string>();
        private string _keyword;
        private bool _authorized;
        private int _keywordRetries = 3;
        private int _simRetries = 3;
        private string _simPin = "1234";
        private bool _scanning;
        private string _pairingAddress;
        private int _pairingStatus;

        public string BlueNrgVersion = "2.1.4";
        public string UnlockChallenge;
        public const string PairingPin = "0000";

        public IDictionary<int, string> Parameters => _parameters;

        private bool KeywordLocked => _keywordRetries == 0;

        private void HandleText(string line)
        {
            var colon = line.IndexOf(':', 1);
            var command = colon < 0 ? line : line.Substring(0, colon);
            var argument = colon < 0 ? string.Empty : line.Substring(colon + 1);
            var fields = argument.Split(',');
            switch (command)
            {
                case ":cfg_connect":
                    _logEnabled = false;
                    SendText("<CFG_CONNECT>\r");
                    break;
                case ":cfg_disconnect":
                    break;
                case ".log":
                    _logEnabled = argument == "1";
                    if (!_logEnabled)
                    {
                        SendText("<LOG>:0\r");
                    }

                    break;
                case ":cfg_info":
                    SendText(Info());
                    break;
                case "@asset_send":
                    SendText($"BlueNRG asset\rCode Version:{BlueNrgVersion}\r");
                    break;
                case "@asset_transp_off" when BlueNrgVersion != null: // without a BlueNRG module the tracker answers ERROR
                    SendText("ASSET TRANSPARENT MODE OFF\r");
                    break;
                case ":cfg_getcfg":
                    var dump = new StringBuilder("<CFG_GETCFG>\r");
                    foreach (var parameter in _parameters)
                    {
                        dump.Append($"{parameter.Key}:{parameter.Value}\r");
                    }

                    dump.Append($"<CFG_GETCFG_END>:{_parameters.Count}\r");
                    Send(Encoding.ASCII.GetBytes(dump.ToString()).Concat(new byte[] { 23, 28, 20, 0, 13 }).ToArray());
                    break;
                case ":cfg_setparam":
                    // The device's command buffer holds 1024 bytes with the '\r'; a longer line sets nothing.
                    SendText($"<SETPARAM_RESULT>:{(line.Length < 1024 ? SetParameters(argument) : 0)}\r");
                    break;
                case ":cfg_save":
                    // A device secured by a keyword keeps its configuration until the keyword is entered.
                    SendText($"<CFG_SAVE>:{(_keyword == null || _authorized ? 1 : 0)}\r");
                    break;
                case ":cfg_default":
                    _parameters.Clear();
                    foreach (var parameter in DefaultParameters)
                    {
                        _parameters[parameter.Key] = parameter.Value;
                    }

                    SendText("<DEFAULT_CFG_END>\r");
                    break;
                case ".reset":
                    // Unlike a real reset, nothing restarts in this stub: only the boot counter
                    // and the login change, and the serial link, logging, parameters and any flash
                    // or upload in progress stay as they were.
                    BootCount++;
                    _authorized = false;
                    break;
                case ":cfg_pin_op":
                    SendText($"<SIMPIN_OP_RESULT>:{fields[0]},{SimPinOperation(fields)}\r");
                    break;
                case ":bt_cmd":
                    SendText($"<BTCMDRES>{BluetoothCommand(fields)}\r");
                    break;
                default:
                    SendText(Security(command, fields) ?? "ERROR\r");
                    break;
            }
        }

        private string Info()
        {
            // Apart from the version, the ids, the SIM retries and the authorization flag, every
            // entry here is a fixed string in this stub, whereas a real tracker fills them from
            // its own state.
            var values = new[]
            {
                FirmwareVersion, "1.0", DeviceId, Imei, "1", "READY", "NOT_INSERTED", _simRetries.ToString(), _keyword == null || _authorized ? "1" : "0",
                "0", "1", "1", "1", "rev42", "GNSS:BT:CAN",
            };
            return string.Concat(values.Select((value, key) => $"cfg_info:{key}:{value}\r"));
        }

        private int SetParameters(string argument)
        {
            var count = 0;
            foreach (var item in argument.Split(';'))
            {
                var separator = item.IndexOf(':');
                if (separator > 0 && int.TryParse(item.Substring(0, separator), out var id) && _parameters.ContainsKey(id))
                {
                    _parameters[id] = item.Substring(separator + 1);
                    count++;
                }
            }

            return count;
        }

        private string Security(string command, string[] fields)
        {
            var success = false;
            switch (command)
            {
                case ":sec_status":
                    success = true;
                    break;
                case ":sec_setkey":
                    success = (_keyword == null || _authorized) && fields.Length == 2 && fields[0].Length > 0 && fields[0] == fields[1];
                    if (success)
                    {
                        _keyword = fields[0];
                        _authorized = true;
                    }

                    break;
                case ":sec_login":
                    success = _keyword != null && !KeywordLocked && fields[0] == _keyword;
                    _authorized = success;
                    _keywordRetries = success ? 3 : Math.Max(0, _keywordRetries - 1);
                    break;
                case ":sec_changekey":
                    success = _keyword != null && !KeywordLocked && fields.Length == 2 && fields[1] == _keyword && fields[0].Length > 0;
                    if (success)
                    {
                        _keyword = fields[0];
                    }

                    break;
                case ":sec_removekey":
                    success = _keyword != null && _authorized;
                    if (success)
                    {
                        _keyword = null;
                    }

                    break;
                case ":sec_getunlock":
                    UnlockChallenge = Convert.ToHexString(Guid.NewGuid().ToByteArray()).Substring(0, 8);
                    return $"<UNLCKCODE>:{UnlockChallenge}\r";
                case ":sec_unlock":
                    // The code that unlocks comes from the maker for the challenge; the stand-in knows no such code.
                    success = false;
                    break;
                default:
                    return null;
            }

            var secured = _keyword != null ? 1 : 0;
            var authorized = _keyword == null || _authorized ? 1 : 0;
            return $"<SECSTAT>{(success ? 1 : 0)},{secured},{authorized},{(KeywordLocked ? 1 : 0)},{_keywordRetries}\r";
        }

        private int SimPinOperation(string[] fields)
        {
            if (fields.Length != 3 || !int.TryParse(fields[0], out var operation) || !fields[1].All(char.IsDigit) || fields[1].Length != 4)
            {
                return 1;
            }

            if (fields[1] != _simPin)
            {
                _simRetries = Math.Max(0, _simRetries - 1);
                return 3;
            }

            _simRetries = 3;
            if (operation == 2)
            {
                if (fields[2].Length != 4 || !fields[2].All(char.IsDigit))
                {
                    return 1;
                }

                _simPin = fields[2];
            }

            return 0;
        }

        private string BluetoothCommand(string[] fields)
        {
            var meta = fields[0];
            var option = fields.Length > 1 ? fields[1] : string.Empty;
            var argument = fields.Length > 2 ? fields[2] : null;
            var result = 1;
            switch ($"{meta},{option}")
            {
                case "0,0":
                    _scanning = false;
                    break;
                case "0,1":
                    _scanning = true;
                    break;
                case "0,2":
                    result = _scanning ? 1 : 0;
                    break;
                case "0,3":
                    result = int.TryParse(argument, out var seconds) && seconds > 0 ? 1 : 0;
                    break;
                case "1,0":
                    return $"1,0,{DeviceList(_discovered)}";
                case "1,1":
                    return $"1,1,{DeviceList(_paired)}";
                case "1,2":
                    _paired.Clear();
                    break;
                case "1,3":
                    result = argument != null && _paired.Remove(argument) ? 1 : 0;
                    break;
                case "2,0":
                    result = _pairingStatus;
                    break;
                case "2,1":
                    result = argument != null && _discovered.ContainsKey(argument) ? 1 : 0;
                    _pairingAddress = result == 1 ? argument : null;
                    _pairingStatus = result;
                    break;
                case "2,2":
                    result = _pairingAddress != null && argument == PairingPin ? 1 : 0;
                    if (result == 1)
                    {
                        _paired[_pairingAddress] = _discovered[_pairingAddress];
                    }

                    _pairingStatus = result == 1 ? 2 : 3;
                    _pairingAddress = null;
                    break;
                default:
                    result = 0;
                    break;
            }

            return $"{meta},{option},{result}";
        }

        /// <summary>
        /// Ten address,name slots after the count; an empty slot is all zeros.
        /// </summary>
        private static string DeviceList(Dictionary<string, string> devices)
        {
            var slots = devices.Select(device => $"{device.Key},{device.Value}")
                .Concat(Enumerable.Repeat("000000000000,", 10 - devices.Count));
            return $"{devices.Count}," + string.Join(",", slots);
        }
    }
}
