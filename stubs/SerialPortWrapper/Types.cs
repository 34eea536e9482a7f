// Stand-in for SerialPortWrapper (outside library): the command, response and link kinds the project uses.
using System.Text;

namespace SerialPortWrapper
{
    public interface ICommand
    {
        byte[] Bytes { get; }
    }

    public enum LinkType
    {
        SerialPort,
        BlueTooth
    }

    public enum ConnectionType
    {
        Serial,
        BlueTooth
    }

    public sealed class Response
    {
        public Response(byte[] bytes)
        {
            Bytes = bytes;
            Text = Encoding.ASCII.GetString(bytes);
        }

        public byte[] Bytes { get; }

        public string Text { get; }
    }

    public sealed class ResponseValue
    {
        public ResponseValue(object key, object value)
        {
            Key = key;
            Value = value;
        }

        public object Key { get; }

        public object Value { get; }
    }
}
