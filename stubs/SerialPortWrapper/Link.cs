// Stand-in for SerialPortWrapper (outside library): a link over System.IO.Ports. Bluetooth's serial
// profile is a serial device path too (e.g. /dev/rfcomm0); the two links differ only in LinkType.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;

namespace SerialPortWrapper
{
    public interface ILink
    {
        LinkType LinkType { get; }

        string Address { get; }

        bool LinkCreated { get; }

        bool Connected { get; }

        Task<Result> OpenAsync(string address, CancellationToken cancellationToken);

        void Close();

        Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken = default);

        Task<Maybe<Response>> ReadAsync(CancellationToken cancellationToken, params byte[] end);

        Task<Maybe<Response>> ReadAsync(uint protocolId, uint requestId, CancellationToken cancellationToken);
    }

    public sealed class Link : ILink
    {
        private const int QuietMilliseconds = 150;
        private readonly List<byte> _received = new List<byte>();
        private SerialPort _port;

        private Link(LinkType linkType)
        {
            LinkType = linkType;
        }

        public static Link SerialPort() => new Link(LinkType.SerialPort);

        public static Link BlueTooth() => new Link(LinkType.BlueTooth);

        public LinkType LinkType { get; }

        public string Address { get; private set; }

        public bool LinkCreated => _port != null;

        public bool Connected => _port?.IsOpen == true;

        public Task<Result> OpenAsync(string address, CancellationToken cancellationToken)
        {
            Close();
            Address = address;
            try
            {
                _port = new SerialPort(address, 115200);
                _port.Open();
                _port.DiscardInBuffer();
                return Task.FromResult(Result.Ok());
            }
            catch (Exception e)
            {
                Close();
                return Task.FromResult(Result.Fail($"Failed to open {address}: {e.Message}"));
            }
        }

        public void Close()
        {
            var port = Interlocked.Exchange(ref _port, null);
            port?.Dispose();
            _received.Clear();
        }

        public Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken = default)
        {
            if (!Connected)
            {
                return Task.FromResult(Result.Fail("Link is not open"));
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromResult(Result.Fail("Write cancelled"));
            }

            try
            {
                // Whatever is left from an earlier answer does not belong to this request.
                _received.Clear();
                _port.DiscardInBuffer();
                _port.Write(command.Bytes, 0, command.Bytes.Length);
                return Task.FromResult(Result.Ok());
            }
            catch (Exception e)
            {
                return Task.FromResult(Result.Fail(e.Message));
            }
        }

        public async Task<Maybe<Response>> ReadAsync(CancellationToken cancellationToken, params byte[] end)
        {
            var quietSince = DateTime.UtcNow;
            while (true)
            {
                if (Receive())
                {
                    quietSince = DateTime.UtcNow;
                }

                if (end != null && end.Length > 0)
                {
                    var index = IndexOf(_received, end);
                    if (index >= 0)
                    {
                        return Take(index + end.Length);
                    }
                }
                else if (_received.Count > 0 && (DateTime.UtcNow - quietSince).TotalMilliseconds >= QuietMilliseconds)
                {
                    return Take(_received.Count);
                }

                await Task.Delay(5, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task<Maybe<Response>> ReadAsync(uint protocolId, uint requestId, CancellationToken cancellationToken)
        {
            var prefix = EndianBitConverter.GetBytes(protocolId).Concat(EndianBitConverter.GetBytes(requestId)).ToArray();
            while (true)
            {
                Receive();
                var start = IndexOf(_received, prefix);
                if (start > 0)
                {
                    _received.RemoveRange(0, start);
                }

                if (start >= 0 && _received.Count >= 12)
                {
                    var length = 14 + ((_received[10] << 8) | _received[11]);
                    if (_received.Count >= length)
                    {
                        return Take(length);
                    }
                }

                await Task.Delay(5, cancellationToken).ConfigureAwait(false);
            }
        }

        private bool Receive()
        {
            if (!Connected)
            {
                throw new OperationCanceledException("Link is not open");
            }

            var count = _port.BytesToRead;
            if (count == 0)
            {
                return false;
            }

            var buffer = new byte[count];
            count = _port.Read(buffer, 0, count);
            _received.AddRange(buffer.Take(count));
            return count > 0;
        }

        private Response Take(int count)
        {
            var bytes = _received.Take(count).ToArray();
            _received.RemoveRange(0, count);
            return new Response(bytes);
        }

        private static int IndexOf(List<byte> data, byte[] pattern)
        {
            for (var i = 0; i + pattern.Length <= data.Count; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
