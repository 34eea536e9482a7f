/*
 * Bit flags of status protocol features; None has no bits set.
 */
using System;

namespace UI.Core.Conventions
{
    [Flags]
    public enum StatusProtocolFeatures : long
    {
        None = 0,
        ExtendedStatus = 1
    }
}
