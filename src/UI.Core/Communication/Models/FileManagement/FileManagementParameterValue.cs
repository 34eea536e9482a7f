/*
 * Encodes a parameter value as a one-byte type code followed by its data. The generic Create picks
 * the code from the runtime value: byte gets 0 with one data byte, uint gets 5 with four bytes
 * from EndianBitConverter, and string gets 16 with a length byte and then ASCII text. Any other
 * value throws NotSupportedException. The base class only stores the code and data and joins them.
 */
using System;
using System.Linq;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Models.FileManagement
{
    /// <summary>
    /// Typed value of a file management parameter, coded as ByteToValueConverterFactory reads it.
    /// </summary>
    public abstract class FileManagementParameterValue
    {
        private readonly byte _typeCode;
        private readonly byte[] _value;

        protected FileManagementParameterValue(byte typeCode, byte[] value)
        {
            _typeCode = typeCode;
            _value = value;
        }

        public byte[] ToBytes()
        {
            return new[] { _typeCode }.Concat(_value).ToArray();
        }
    }

    public sealed class FileManagementParameterValue<T> : FileManagementParameterValue
    {
        private const byte ByteTypeCode = 0;
        private const byte UIntTypeCode = 5;
        private const byte StringTypeCode = 16;

        private FileManagementParameterValue(byte typeCode, byte[] value) : base(typeCode, value)
        {
        }

        public static FileManagementParameterValue<T> Create(T value)
        {
            // The switch tests the value, not T, so a null string matches no case and ends in the
            // exception.
            switch (value)
            {
                case byte byteValue:
                    return new FileManagementParameterValue<T>(ByteTypeCode, new[] { byteValue });
                case uint uintValue:
                    return new FileManagementParameterValue<T>(UIntTypeCode, EndianBitConverter.GetBytes(uintValue));
                case string stringValue:
                    byte[] text = Encoding.ASCII.GetBytes(stringValue);
                    // The checked cast throws OverflowException for text over 255 bytes; "ab"
                    // encodes as 16, 2, 'a', 'b'.
                    return new FileManagementParameterValue<T>(StringTypeCode, new[] { checked((byte)text.Length) }.Concat(text).ToArray());
                default:
                    throw new NotSupportedException($"File management parameter of type {typeof(T).Name} is not supported");
            }
        }
    }
}
