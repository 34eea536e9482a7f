// Stand-in for Configuration.Generator (outside library): splits a byte array into chunks of n bytes.
using System;
using System.Collections.Generic;

namespace Configuration.Generator.Extensions
{
    public static class ByteArrayExtensions
    {
        public static IEnumerable<byte[]> Split(this byte[] array, int size)
        {
            for (var index = 0; index < array.Length; index += size)
            {
                yield return array.AsSpan(index, Math.Min(size, array.Length - index)).ToArray();
            }
        }
    }
}
