/*
 * Looks up the protocol type code for a .NET type, numbering the integer and floating-point types
 * 0 through 9 and string 16.
 */
using System;
using System.Collections.Generic;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// The type code a value of a .NET type travels under.
    /// </summary>
    public static class ParameterTypeMap
    {
        /// <summary>
        /// Codes 0, 5 and 16 match the codes FileManagementParameterValue writes for byte, uint and
        /// string.
        /// </summary>
        private static readonly Dictionary<Type, ParameterType> Map = new Dictionary<Type, ParameterType>
        {
            { typeof(byte), new ParameterType(0, typeof(byte)) },
            { typeof(sbyte), new ParameterType(1, typeof(sbyte)) },
            { typeof(short), new ParameterType(2, typeof(short)) },
            { typeof(ushort), new ParameterType(3, typeof(ushort)) },
            { typeof(int), new ParameterType(4, typeof(int)) },
            { typeof(uint), new ParameterType(5, typeof(uint)) },
            { typeof(long), new ParameterType(6, typeof(long)) },
            { typeof(ulong), new ParameterType(7, typeof(ulong)) },
            { typeof(float), new ParameterType(8, typeof(float)) },
            { typeof(double), new ParameterType(9, typeof(double)) },
            { typeof(string), new ParameterType(16, typeof(string)) },
        };

        /// <summary>
        /// Returns null for any type not in the map, such as bool or decimal, so callers must check
        /// the result before using it.
        /// </summary>
        public static ParameterType GetParameterType<T>() => Map.TryGetValue(typeof(T), out var parameterType) ? parameterType : null;
    }
}
