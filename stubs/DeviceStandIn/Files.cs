// Stand-in for the GPS tracker (a device): the files it keeps (dump files, certificates, uploads) and the
// file-management answers of its advanced protocol. Payloads are TLV lists: id (2) type (1) value.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DeviceStandIn
{
    public sealed partial class Device
    {
        private const string DumpDirectory = "/sd/dump/";
        private const int ChunkSize = 256;
        private const int PacketSize = 512;
        private const int PacketsBeforeAck = 4;
        private static readonly string[] CertificatePaths = { "/cert/root.pem", "/cert/device.crt", "/cert/device.key" };

        /// <summary>
        /// The stub keeps files only in this in-memory dictionary, so uploads and deletions last
        /// only as long as the process, unlike a real tracker, which keeps its files on its own
        /// storage.
        /// </summary>
        public readonly SortedDictionary<string, byte[]> Files = new SortedDictionary<string, byte[]>
        {
            { DumpDirectory + "crash_001.bin", Enumerable.Range(0, 700).Select(i => (byte)i).ToArray() },
            { DumpDirectory + "events_002.txt", Encoding.ASCII.GetBytes("boot\rgnss fix\rsleep\r") },
            { DumpDirectory + "../../escape.txt", Encoding.ASCII.GetBytes("outside") },
        };

        public int DropPacket;
        public int FreeSpace = 64 * 1024;
        private string _uploadPath;
        private byte[] _upload;
        private int _uploadReceived;
        private int _resendPacket;
        private byte[] _download;

        private bool HandleFileFrame(ushort command, byte[] payload)
        {
            switch (command)
            {
                case 0x002A: // FileManagement: dump listing, certificates, upload notification, file info
                case 0x0029: // FirmwareFileManagement: download, delete
                    var request = ReadTlv(payload);
                    var path = Text(request, 3);
                    switch (request.GetValueOrDefault(1)?[0])
                    {
                        case 1:
                            Upload(request);
                            break;
                        case 2 when command == 0x0029:
                            Download(path);
                            break;
                        case 2 when request[2][0] == 1:
                            var names = Files.Keys.Where(p => p.StartsWith(DumpDirectory)).Select(p => p.Substring(DumpDirectory.Length)).ToList();
                            SendFrame(Ack, new[] { (byte)names.Count });
                            names.ForEach(name => SendFrame(Ack, Answer(2, 0, Tlv(8, 16, DumpDirectory), Tlv(9, 16, name))));
                            break;
                        case 2:
                            var exists = Files.TryGetValue(CertificatePaths[request[2][0] - 2], out var certificate);
                            SendFrame(0x0009, exists ? Answer(2, 0, Tlv(4, 5, BigEndian((uint)certificate.Length))) : Answer(2, 3));
                            break;
                        case 3:
                            SendFrame(0x000B, Answer(3, (byte)(Files.Remove(path) ? 0 : 3)));
                            break;
                        case 4:
                            SendFrame(0x0009, Files.ContainsKey(path) ? Answer(4, 2) : Answer(4, 0, Tlv(7, 4, BigEndian(FreeSpace)), Tlv(12, 4, BigEndian(FreeSpace - Files.Values.Sum(f => f.Length)))));
                            break;
                    }

                    return true;
                case 0x002B: // FileDataPacket: packet number, data
                    FilePacket(BinaryPrimitives.ReadInt32BigEndian(payload), payload.Skip(4).ToArray());
                    return true;
                case 0x0004: // RecordsReady: 0 saved, 3 failed, 2 + chunk id: that chunk again
                    if (payload[0] == 2)
                    {
                        SendChunk(BinaryPrimitives.ReadInt32BigEndian(payload.AsSpan(1)));
                    }

                    return true;
                default:
                    return false;
            }
        }

        private void Upload(Dictionary<int, byte[]> request)
        {
            var size = (int)BinaryPrimitives.ReadUInt32BigEndian(request[4]);
            var name = Text(request, 5);
            _uploadPath = name == null ? Text(request, 3) : CertificatePaths[name.Contains("key") ? 2 : name.Contains("root") || name.Contains("ca") ? 0 : 1];
            var code = name == null && Files.ContainsKey(_uploadPath) ? 2 : size > FreeSpace - Files.Values.Sum(f => f.Length) ? 6 : 0;
            _upload = code == 0 ? new byte[size] : null;
            _uploadReceived = 0;
            _resendPacket = 0;
            SendFrame(0x0009, code == 0 ? Answer(1, 0, Tlv(3, 0, new[] { (byte)PacketsBeforeAck })) : Answer(1, (byte)code));
        }

        private void FilePacket(int number, byte[] data)
        {
            var packets = (_upload.Length + PacketSize - 1) / PacketSize;
            var resent = number == _resendPacket;
            if (number == DropPacket)
            {
                DropPacket = 0;
                _resendPacket = number;
            }
            else if ((number - 1) * PacketSize + data.Length > _upload.Length)
            {
                SendFrame(Ack, Answer(1, 3));
                return;
            }
            else
            {
                data.CopyTo(_upload, (number - 1) * PacketSize);
                _uploadReceived += data.Length;
            }

            if (_uploadReceived == _upload.Length)
            {
                Files[_uploadPath] = _upload;
            }

            if (resent)
            {
                _resendPacket = 0;
            }
            else if (number % PacketsBeforeAck == 0 || number == packets)
            {
                SendFrame(Ack, _resendPacket != 0 ? Answer(1, 2, Tlv(10, 5, BigEndian(_resendPacket))) : Answer(1, (byte)(number == packets ? 1 : 0)));
            }
        }

        private void Download(string path)
        {
            if (path == null || !Files.TryGetValue(path, out _download))
            {
                SendFrame(0x000B, Answer(2, (byte)(path == null ? 5 : 3)));
                return;
            }

            var md5 = MD5.HashData(_download);
            SendFrame(0x000B, Answer(2, 0, Tlv(4, 5, BigEndian((uint)_download.Length)), Tlv(5, 3, BigEndian((short)ChunkSize)), Tlv(6, 21, md5.Take(2).ToArray()), Tlv(7, 5, BigEndian(1))));
            for (var chunk = 1; (chunk - 1) * ChunkSize < _download.Length; chunk++)
            {
                SendChunk(chunk);
            }
        }

        private void SendChunk(int chunk) =>
            SendFrame(0x000C, BigEndian(chunk).Concat(_download.Skip((chunk - 1) * ChunkSize).Take(ChunkSize)).ToArray());

        /// <summary>
        /// Answer type (the request's command), return code, then the answer's own parameters.
        /// </summary>
        private static byte[] Answer(byte answerType, byte returnCode, params byte[][] parameters) =>
            Tlv(1, 0, new[] { answerType }).Concat(Tlv(2, 0, new[] { returnCode })).Concat(parameters.SelectMany(p => p)).ToArray();

        private static byte[] Tlv(int id, byte type, byte[] value) =>
            BigEndian((short)id).Concat(new[] { type }).Concat(type == 16 ? new[] { (byte)value.Length } : Array.Empty<byte>()).Concat(value).ToArray();

        private static byte[] Tlv(int id, byte type, string value) => Tlv(id, type, Encoding.ASCII.GetBytes(value));

        private static string Text(Dictionary<int, byte[]> request, int id) =>
            request.TryGetValue(id, out var value) ? Encoding.ASCII.GetString(value) : null;

        private static Dictionary<int, byte[]> ReadTlv(byte[] payload)
        {
            var values = new Dictionary<int, byte[]>();
            for (var index = 0; index + 3 <= payload.Length;)
            {
                var id = BinaryPrimitives.ReadInt16BigEndian(payload.AsSpan(index));
                var type = payload[index + 2];
                index += 3;
                var size = type == 16 ? payload[index++] : type == 0 ? 1 : type == 3 || type == 21 ? 2 : 4;
                values[id] = payload.Skip(index).Take(size).ToArray();
                index += size;
            }

            return values;
        }
    }
}
