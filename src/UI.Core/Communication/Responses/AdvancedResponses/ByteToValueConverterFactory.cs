/*
 * Maps one-byte type codes from response payloads to converters that turn raw bytes into typed
 * values. A single shared instance is created lazily through Default. Callers use a converter's
 * Size to know how many bytes to slice, then Convert to decode them. A Size of 0 marks a
 * variable-length value whose length the caller must read from the stream.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public sealed class ByteToValueConverterFactory
    {
        private readonly Dictionary<byte, Converter> _converters;
        private static ByteToValueConverterFactory _default;
        /// <summary>
        /// The instance is created on first access and reused afterwards.
        /// </summary>
        public static ByteToValueConverterFactory Default => _default ?? (_default = new ByteToValueConverterFactory());

        private ByteToValueConverterFactory()
        {
            // Codes 0–9 are fixed-width numbers, 16 and 19 are variable-length string and raw
            // bytes, 17 is a 4-byte uint, 18 is a 6-byte array, 20–23 are hex strings of 1, 2, 4
            // and 8 bytes, and 24 is a variable-length hex string.
            _converters = new Dictionary<byte, Converter>
            {
                { 0, new Converter(typeof(byte), 1, value => EndianBitConverter.ToByte(value)) },
                { 1, new Converter(typeof(sbyte), 1, value => EndianBitConverter.ToSByte(value)) },
                { 2, new Converter(typeof(short), 2, value => EndianBitConverter.ToInt16(value, 0)) },
                { 3, new Converter(typeof(ushort), 2, value => EndianBitConverter.ToUInt16(value, 0)) },
                { 4, new Converter(typeof(int), 4, value => EndianBitConverter.ToInt32(value, 0)) },
                { 5, new Converter(typeof(uint), 4, value => EndianBitConverter.ToUInt32(value, 0)) },
                { 6, new Converter(typeof(long), 8, value => EndianBitConverter.ToInt64(value, 0)) },
                { 7, new Converter(typeof(ulong), 8, value => EndianBitConverter.ToUInt64(value, 0)) },
                { 8, new Converter(typeof(float), 4, value => EndianBitConverter.ToSingle(value)) },
                { 9, new Converter(typeof(double), 8, value => EndianBitConverter.ToDouble(value)) },
                { 16, new Converter(typeof(string), 0, value => EndianBitConverter.ToStringValue(value)) },
                { 17, new Converter(typeof(uint), 4, value => EndianBitConverter.ToUInt32(value, 0)) },
                { 18, new Converter(typeof(byte[]), 6, value => value) },
                { 19, new Converter(typeof(byte[]), 0, value => value) },
                { 20, new Converter(typeof(string), 1, value => EndianBitConverter.ToHexString(value)) },
                { 21, new Converter(typeof(string), 2, value => EndianBitConverter.ToHexString(value)) },
                { 22, new Converter(typeof(string), 4, value => EndianBitConverter.ToHexString(value)) },
                { 23, new Converter(typeof(string), 8, value => EndianBitConverter.ToHexString(value)) },
                { 24, new Converter(typeof(string), 0, value => EndianBitConverter.ToHexString(value)) }
            }
            ;
        }

        public Converter Get(byte code)
        {
            // For a missing code, TryGetValue leaves the default struct, whose null function makes
            // CanConvert false.
            _converters.TryGetValue(code, out var converter);
            return converter;
        }

        public Converter Get(byte[] code)
        {
            // Only the first byte is used as the code; an empty array throws
            // IndexOutOfRangeException.
            return Get(code[0]);
        }

        public Converter Get<T>()
        {
            // When no parameter type is found for T, the default converter is returned, in the
            // same unusable state as an unknown code.
            var parameterType = ParameterTypeMap.GetParameterType<T>();
            if (parameterType == null)
                return default;

            return Get(parameterType.Byte);
        }

        /// <summary>
        /// A struct, so an unknown code yields a default value rather than null; CanConvert is the
        /// check callers must make.
        /// </summary>
        public struct Converter
        {
            private readonly Type _type;
            private readonly int _size;
            private readonly Func<byte[], object> _function;

            public Converter(Type type, int size, Func<byte[], object> function)
            {
                _type = type;
                _size = size;
                _function = function;
            }
            public bool CanConvert => _function != null;

            /// <summary>
            /// Reading Size or Type on a default converter throws, so CanConvert must be tested
            /// first.
            /// </summary>
            public int Size
            {
                get
                {
                    if (_function == null)
                        throw new NullReferenceException("converter");
                    return _size;
                }
            }

            public Type Type
            {
                get
                {
                    if (_function == null)
                        throw new NullReferenceException("converter");
                    return _type;
                }
            }

            public object Convert(byte[] data)
            {
                // On a default converter this returns null instead of throwing.
                return _function?.Invoke(data);
            }
        }
    }
}
