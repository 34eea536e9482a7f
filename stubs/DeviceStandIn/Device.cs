// Stand-in for the GPS tracker (a device): a plain tracker that answers the project's text and advanced
// commands on a serial path from its own state. Text requests end with '\r'; an advanced frame starts with
// byte 0x00: protocol id (4) request id (4) command id (2) payload length (2) payload, CRC16 (2) over all
// after the protocol id, big-endian.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public sealed partial class Device : IDisposable
    {
        private readonly SerialPort _port;
        private readonly object _writeLock = new object();
        private readonly List<byte> _pending = new List<byte>();
        private uint _protocolId;
        private uint _requestId;
        private bool _logEnabled;
        private int _logLine;

        public string Imei = "356307042441013";
        public string FirmwareVersion = "03.28.07";
        public string DeviceId = "FMB920";
        /// <summary>
        /// Counts down the frames sent: the one it reaches 1 for goes out with a bad CRC.
        /// </summary>
        public int CorruptCrcFrame;

        /// <summary>
        /// A device that answers nothing: what it receives is dropped.
        /// </summary>
        public bool Silent;

        public Device(string path)
        {
            _port = new SerialPort(path, 115200);
            _port.Open();
        }

        public void Run(CancellationToken cancellationToken)
        {
            var nextLog = DateTime.UtcNow;
            while (!cancellationToken.IsCancellationRequested)
            {
                var count = _port.BytesToRead;
                if (count > 0)
                {
                    var buffer = new byte[count];
                    count = _port.Read(buffer, 0, count);
                    if (!Silent)
                    {
                        _pending.AddRange(buffer.Take(count));
                        Process();
                    }
                }
                else if (_logEnabled && DateTime.UtcNow >= nextLog)
                {
                    nextLog = DateTime.UtcNow.AddMilliseconds(200);
                    // The satellite count and fix flag in this periodic log line are fixed values
                    // in this stub, so only the line counter changes, while a real tracker logs
                    // the values its receiver currently has.
                    SendText($"[GPS] line {++_logLine}: sats 7, fix 1\r");
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
        }

        public void Dispose() => _port.Dispose();

        public void SendText(string text) => Send(Encoding.ASCII.GetBytes(text));

        /// <summary>
        /// Answers the advanced request being handled.
        /// </summary>
        public void SendFrame(ushort responseId, byte[] payload)
        {
            var body = new byte[8 + payload.Length];
            BinaryPrimitives.WriteUInt32BigEndian(body, _requestId);
            BinaryPrimitives.WriteUInt16BigEndian(body.AsSpan(4), responseId);
            BinaryPrimitives.WriteUInt16BigEndian(body.AsSpan(6), (ushort)payload.Length);
            payload.CopyTo(body, 8);
            var frame = new byte[4 + body.Length + 2];
            BinaryPrimitives.WriteUInt32BigEndian(frame, _protocolId);
            body.CopyTo(frame, 4);
            BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(frame.Length - 2), (ushort)(Crc16(body) ^ (CorruptCrcFrame > 0 && --CorruptCrcFrame == 0 ? 0xFFFF : 0)));
            Send(frame);
        }

        private void Send(byte[] bytes)
        {
            lock (_writeLock)
            {
                _port.Write(bytes, 0, bytes.Length);
            }
        }

        private void Process()
        {
            while (_pending.Count > 0)
            {
                if (_pending[0] == '\n')
                {
                    _pending.RemoveAt(0);
                    continue;
                }

                if (_pending[0] == 0x00)
                {
                    if (_pending.Count < 12 || _pending.Count < 14 + ((_pending[10] << 8) | _pending[11]))
                    {
                        return;
                    }

                    var frame = _pending.Take(14 + ((_pending[10] << 8) | _pending[11])).ToArray();
                    _pending.RemoveRange(0, frame.Length);
                    _protocolId = BinaryPrimitives.ReadUInt32BigEndian(frame);
                    _requestId = BinaryPrimitives.ReadUInt32BigEndian(frame.AsSpan(4));
                    var body = frame.Skip(4).Take(frame.Length - 6).ToArray();
                    var payload = frame.Skip(12).Take(frame.Length - 14).ToArray();
                    if (BinaryPrimitives.ReadUInt16BigEndian(frame.AsSpan(frame.Length - 2)) != Crc16(body))
                    {
                        SendFrame(Nack, Encoding.ASCII.GetBytes("CRC error"));
                        continue;
                    }

                    HandleFrame(BinaryPrimitives.ReadUInt16BigEndian(frame.AsSpan(8)), payload);
                    continue;
                }

                var end = _pending.IndexOf((byte)'\r');
                if (end < 0)
                {
                    return;
                }

                var line = Encoding.ASCII.GetString(_pending.Take(end).ToArray()).Trim();
                _pending.RemoveRange(0, end + 1);
                if (line.Length > 0 && !HandleFirmwareText(line))
                {
                    HandleText(line);
                }
            }
        }

        private static ushort Crc16(byte[] bytes)
        {
            ushort crc = 0;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }
    }
}
