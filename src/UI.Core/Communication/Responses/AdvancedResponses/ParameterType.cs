/*
 * Pairs a one-byte type code with its .NET type; Get<T> uses the byte to pick a converter.
 */
using System;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public class ParameterType
    {
        public byte Byte { get; private set; }
        public Type Type { get; private set; }
        public ParameterType(byte b, Type type)
        {
            Byte = b;
            Type = type;
        }
    }
}
