// Stand-in for SerialPortWrapper (outside library): big-endian conversions of protocol fields.
using System;
using System.Buffers.Binary;
using System.Text;

namespace SerialPortWrapper
{
    public static class EndianBitConverter
    {
        public static byte ToByte(byte[] value) => value[0];

        public static sbyte ToSByte(byte[] value) => unchecked((sbyte)value[0]);

        public static short ToInt16(byte[] value, int index) => BinaryPrimitives.ReadInt16BigEndian(value.AsSpan(index));

        public static ushort ToUInt16(byte[] value, int index) => BinaryPrimitives.ReadUInt16BigEndian(value.AsSpan(index));

        public static int ToInt32(byte[] value, int index) => BinaryPrimitives.ReadInt32BigEndian(value.AsSpan(index));

        public static uint ToUInt32(byte[] value, int index) => BinaryPrimitives.ReadUInt32BigEndian(value.AsSpan(index));

        public static long ToInt64(byte[] value, int index) => BinaryPrimitives.ReadInt64BigEndian(value.AsSpan(index));

        public static ulong ToUInt64(byte[] value, int index) => BinaryPrimitives.ReadUInt64BigEndian(value.AsSpan(index));

        public static float ToSingle(byte[] value) => BinaryPrimitives.ReadSingleBigEndian(value);

        public static double ToDouble(byte[] value) => BinaryPrimitives.ReadDoubleBigEndian(value);

        public static string ToStringValue(byte[] value) => Encoding.ASCII.GetString(value).TrimEnd('\0');

        public static string ToHexString(byte[] value) => Convert.ToHexString(value);

        public static byte[] GetBytes(short value)
        {
            var bytes = new byte[2];
            BinaryPrimitives.WriteInt16BigEndian(bytes, value);
            return bytes;
        }

        public static byte[] GetBytes(ushort value)
        {
            var bytes = new byte[2];
            BinaryPrimitives.WriteUInt16BigEndian(bytes, value);
            return bytes;
        }

        public static byte[] GetBytes(int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            return bytes;
        }

        public static byte[] GetBytes(uint value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return bytes;
        }
    }
}
