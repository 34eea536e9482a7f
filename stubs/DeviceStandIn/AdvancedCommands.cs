// Stand-in for the GPS tracker (a device): its advanced (binary) protocol answers, from its own state.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public sealed partial class Device
    {
        private const ushort Ack = 0x0001;
        private const ushort Nack = 0x0002;
        private const int RecordsPerPacket = 10;

        private readonly byte[] _douts = new byte[4];
        private readonly Dictionary<int, string> _lockPasswords = new Dictionary<int, string> { { 1, "lock01" } };
        private readonly HashSet<int> _connectedLocks = new HashSet<int>();
        private readonly List<byte[]> _accFrames = new List<byte[]>();
        private int _recordsSent;
        private int _lastPacketRecords;
        private int _programNumberPolls;
        private byte _iccidStatus;

        public readonly List<byte[]> Records = Enumerable.Range(0, 25).Select(Record).ToList();
        public readonly uint[] Counters = { 1200, 3400, 5, 7 };
        public int BootCount = 1;
        public bool TsmConnected = true;
        public byte[] SimLockCode = { 0x12, 0x34, 0x56, 0x78 };
        public string IccidActivationCode = "ACT-4411";
        public const string LockAddress = "A1B2C3D4E5F6";

        private void HandleFrame(ushort command, byte[] payload)
        {
            switch (command)
            {
                case 0x0001: // GetInfo: the records held
                    _recordsSent = 0;
                    SendFrame(Ack, Array.Empty<byte>());
                    SendFrame(0x0004, BigEndian((long)Records.Count));
                    break;
                case 0x0002: // GetRecords: the count, then the next packet
                    _lastPacketRecords = Math.Min(RecordsPerPacket, Records.Count - _recordsSent);
                    if (_lastPacketRecords > 0)
                    {
                        SendFrame(0x0006, BigEndian(Records.Count - _recordsSent).Concat(BigEndian(0)).ToArray());
                    }

                    SendFrame(Ack, new[] { (byte)_lastPacketRecords });
                    if (_lastPacketRecords > 0)
                    {
                        SendFrame(0x0005, Records.Skip(_recordsSent).Take(_lastPacketRecords).SelectMany(r => r).ToArray());
                        _recordsSent += _lastPacketRecords;
                    }

                    break;
                case 0x0003: // DeleteRecords: the packet last sent
                    _recordsSent -= _lastPacketRecords;
                    Records.RemoveRange(_recordsSent, _lastPacketRecords);
                    _lastPacketRecords = 0;
                    SendFrame(Ack, Array.Empty<byte>());
                    break;
                case 0x0010: // GetStatusData: two packets
                    SendPackets(Packet(Entry(1, 5, BigEndian(BootCount)), Entry(2, 16, FirmwareVersion)), Packet(Counters.Select((counter, index) => Entry(3 + index, 5, BigEndian(counter))).ToArray()));
                    break;
                case 0x0011: // GetExtendedStatusData: one packet for a known group
                    var group = BinaryPrimitives.ReadInt16BigEndian(payload);
                    var packet = group == 1 ? Packet(Entry(21, 0, new byte[] { 9 }), Entry(22, 0, new byte[] { 1 })) : group == 2 ? Packet(Entry(31, 16, "24602"), Entry(32, 0, new byte[] { 4 })) : null;
                    SendPackets(packet == null ? Array.Empty<string>() : new[] { Encoding.Latin1.GetString(payload) + packet });
                    break;
                case 0x0012: // RequestIoInfo
                    SendPackets(Packet(_douts.Select((state, index) => Entry(179 + index, 0, new[] { state })).ToArray()));
                    break;
                case 0x0013: // RequestObdInfo
                    SendPackets(Packet(Entry(30, 0, new byte[] { 2 }), Entry(31, 0, new byte[] { 45 })));
                    break;
                case 0x0014: // RequestLvcanInfo
                    SendPackets(Packet(Entry(81, 3, BigEndian((short)72)), Entry(82, 0, new byte[] { 30 })));
                    break;
                case 0x0015: // LastReceivedData: status transfer protocol features (0x0310)
                    if (payload.Length == 2 && BinaryPrimitives.ReadInt16BigEndian(payload) == 0x0310)
                    {
                        SendFrame(Ack, new byte[] { 0x03, 0x10, 0x07 }.Concat(BigEndian(1L)).ToArray());
                    }
                    else
                    {
                        SendFrame(Nack, Encoding.ASCII.GetBytes("Unknown parameter"));
                    }

                    break;
                case 0x0016: // RequestLlsFuelIds
                    SendFrame(Ack, new byte[] { 0x00, 0x01, 0x00, 0x02 });
                    break;
                case 0x0017: // RequestDallasTemperatureIds
                    SendFrame(Ack, Convert.FromHexString("28FF641E0F1603A1"));
                    break;
                case 0x0018: // CheckTsmConnection: zeros when connected
                    SendFrame(Ack, new[] { (byte)(TsmConnected ? 0 : 1) });
                    break;
                case 0x0019: // RequestLvCanProgramNumbers: scan started, in progress, then the numbers; the next request starts over
                    _programNumberPolls = _programNumberPolls % 3 + 1;
                    SendFrame(0x0007, _programNumberPolls < 3 ? new[] { (byte)_programNumberPolls } : new byte[] { 0x01, 0x23, 0x04, 0x56, 0xFF, 0xFF });
                    break;
                case 0x0020: // ResetSentTrafficData
                case 0x0021: // ResetReceivedTrafficData
                case 0x0022: // ResetSentSmsData
                case 0x0023: // ResetReceivedSmsData
                    Counters[command - 0x0020] = 0;
                    SendFrame(Ack, Array.Empty<byte>());
                    break;
                case 0x0024: // FormatSdCard
                    foreach (var path in Files.Keys.Where(path => path.StartsWith("/sd/")).ToList())
                    {
                        Files.Remove(path);
                    }

                    SendFrame(Ack, Array.Empty<byte>());
                    break;
                case 0x0025: // ResetSpecId: unlocks the SIM with its code
                    SendFrame(Ack, new[] { (byte)(payload.SequenceEqual(SimLockCode) ? 0 : 1) });
                    break;
                case 0x0026: // GetIccidBindingStatus
                    SendFrame(Ack, new[] { _iccidStatus });
                    break;
                case 0x0027: // BindIccid
                case 0x0028: // UnlockIccid
                    var valid = Encoding.ASCII.GetString(payload) == IccidActivationCode;
                    _iccidStatus = valid ? (byte)(command == 0x0027 ? 1 : 4) : _iccidStatus;
                    SendFrame(Ack, new[] { (byte)(valid ? 0 : 1) });
                    break;
                case 0x0030: // SetDoutState: output, state
                    if (payload.Length == 2 && payload[0] >= 1 && payload[0] <= _douts.Length)
                    {
                        _douts[payload[0] - 1] = payload[1];
                        SendFrame(Ack, Array.Empty<byte>());
                    }
                    else
                    {
                        SendFrame(Nack, Encoding.ASCII.GetBytes("Invalid output"));
                    }

                    break;
                case 0x0031: // ConnectToLock: number, type, address
                case 0x0032: // UpdateLockStatus
                case 0x0033: // UnlockLock
                case 0x0034: // LockPasswordChange: number, current and new password
                    SendFrame(Ack, new[] { payload[0], LockCommand(command, payload) });
                    break;
                case 0x0040: // StartAccCapture: seconds
                    _accFrames.Clear();
                    var start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    for (var second = 0; second < payload[0]; second++)
                    {
                        _accFrames.Add(BigEndian(start + second).Concat(Enumerable.Range(0, 25).SelectMany(i => BigEndian((short)i).Concat(BigEndian((short)-i)).Concat(BigEndian((short)1000)))).ToArray());
                    }

                    SendFrame(Ack, new[] { (byte)(payload[0] == 0 ? 0 : 1) });
                    break;
                case 0x0041: // StopAccCapture
                    SendFrame(Ack, Array.Empty<byte>());
                    break;
                case 0x0042: // UploadAcc
                    SendFrame(Ack, new[] { (byte)_accFrames.Count });
                    _accFrames.ForEach(frame => SendFrame(Ack, frame));
                    break;
                case 0x0050: // BleScan
                    SendPackets(Packet(_discovered.SelectMany((device, index) => new[] { Entry(index + 1, 19, Convert.FromHexString(device.Key)), Entry(index + 101, 16, device.Value) }).ToArray()));
                    break;
                case 0x0051: // BleServices: address
                    SendPackets(_discovered.ContainsKey(Convert.ToHexString(payload)) ? new[] { Packet(Entry(1, 21, new byte[] { 0x18, 0x0F }), Entry(2, 21, new byte[] { 0x18, 0x0A })) } : Array.Empty<string>());
                    break;
                case 0x0060: // RequestLoginListIds
                    SendFrame(0x0008, BigEndian(1001L).Concat(BigEndian(1002L)).ToArray());
                    break;
                default:
                    if (!HandleFileFrame(command, payload))
                    {
                        SendFrame(Nack, Encoding.ASCII.GetBytes("Unknown command"));
                    }

                    break;
            }
        }

        private byte LockCommand(ushort command, byte[] payload)
        {
            var number = payload[0];
            if (!_lockPasswords.ContainsKey(number) || (command == 0x0031 && Encoding.ASCII.GetString(payload.Skip(2).ToArray()) != LockAddress))
            {
                return 0x01;
            }

            if (command == 0x0031)
            {
                _connectedLocks.Add(number);
            }
            else if (!_connectedLocks.Contains(number))
            {
                return 0x02;
            }
            else if (command == 0x0034)
            {
                var passwords = Encoding.ASCII.GetString(payload.Skip(1).ToArray());
                if (!passwords.StartsWith(_lockPasswords[number]) || passwords.Length == _lockPasswords[number].Length)
                {
                    return 0x03;
                }

                _lockPasswords[number] = passwords.Substring(_lockPasswords[number].Length);
            }

            return 0x10;
        }

        /// <summary>
        /// An acknowledgement with the packet count, then each packet: entry count (1) and the entries.
        /// </summary>
        private void SendPackets(params string[] packets)
        {
            SendFrame(Ack, new[] { (byte)packets.Length });
            foreach (var packet in packets)
            {
                SendFrame(Ack, Encoding.Latin1.GetBytes(packet));
            }
        }

        private static string Packet(params string[] entries) => (char)entries.Length + string.Concat(entries);

        /// <summary>
        /// One status entry: id (2) type code (1) [length (1) for variable types] value.
        /// </summary>
        private static string Entry(int id, byte type, byte[] value)
        {
            var variable = type == 16 || type == 19 || type == 24;
            var bytes = BigEndian((short)id).Concat(new[] { type }).Concat(variable ? new[] { (byte)value.Length } : Array.Empty<byte>()).Concat(value);
            return Encoding.Latin1.GetString(bytes.ToArray());
        }

        private static string Entry(int id, byte type, string value) => Entry(id, type, Encoding.ASCII.GetBytes(value));

        private static byte[] Record(int index) => BigEndian(1_700_000_000L + index * 60).Concat(BigEndian(546_800_000 + index)).Concat(BigEndian(252_700_000 - index)).ToArray();

        private static byte[] BigEndian(long value) => BitConverter.GetBytes(value).Reverse().ToArray();

        private static byte[] BigEndian(int value) => BitConverter.GetBytes(value).Reverse().ToArray();

        private static byte[] BigEndian(uint value) => BitConverter.GetBytes(value).Reverse().ToArray();

        private static byte[] BigEndian(short value) => BitConverter.GetBytes(value).Reverse().ToArray();
    }
}
