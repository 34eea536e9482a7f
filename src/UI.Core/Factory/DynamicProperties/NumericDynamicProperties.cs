/*
 * Concrete numeric dynamic properties for byte, short, ushort, uint, long, ulong, float and
 * double. Each only passes its default text, step, bounds and font size to the generic base. All
 * conversion and fitting of bounds into the type's range happens in that base.
 */
namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// Byte values; bounds outside 0 to 255 saturate into that range, so a max of 300 becomes 255.
    /// </summary>
    public sealed class ByteDynamicProperty : NumericDynamicProperty<byte>
    {
        public ByteDynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }

    /// <summary>
    /// Signed 16-bit values; a min of -40000 saturates to -32768.
    /// </summary>
    public sealed class Int16DynamicProperty : NumericDynamicProperty<short>
    {
        public Int16DynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }

    /// <summary>
    /// Unsigned 16-bit values; negative bounds saturate to 0.
    /// </summary>
    public sealed class UInt16DynamicProperty : NumericDynamicProperty<ushort>
    {
        public UInt16DynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }

    /// <summary>
    /// Unsigned 32-bit values; negative bounds saturate to 0, and bounds above 4294967295 saturate
    /// to it.
    /// </summary>
    public sealed class UInt32DynamicProperty : NumericDynamicProperty<uint>
    {
        public UInt32DynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }

    /// <summary>
    /// Signed 64-bit values; bounds beyond the long range saturate to its limits.
    /// </summary>
    public sealed class Int64DynamicProperty : NumericDynamicProperty<long>
    {
        public Int64DynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }

    /// <summary>
    /// Unsigned 64-bit values; negative bounds saturate to 0.
    /// </summary>
    public sealed class UInt64DynamicProperty : NumericDynamicProperty<ulong>
    {
        public UInt64DynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }

    /// <summary>
    /// Single-precision values; decimal bounds are converted to the nearest float.
    /// </summary>
    public sealed class FloatDynamicProperty : NumericDynamicProperty<float>
    {
        public FloatDynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }

    /// <summary>
    /// Double-precision values; decimal bounds are converted to the nearest double.
    /// </summary>
    public sealed class DoubleDynamicProperty : NumericDynamicProperty<double>
    {
        public DoubleDynamicProperty(string defaultValue, decimal increment, decimal min, decimal max, int fontSize)
            : base(defaultValue, increment, min, max, fontSize)
        {
        }
    }
}
