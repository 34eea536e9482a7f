/*
 * One-byte ICCID binding states, numbered 0 to 4 in the order declared.
 */
namespace UI.Core.Helpers.Enums
{
    public enum IccidBindStatus : byte
    {
        NotBound = 0,
        Bound = 1,
        IccidMismatch = 2,
        Locked = 3,
        Unlocked = 4
    }
}
