/*
 * One-byte result of an ICCID unlock; only 0 counts as success.
 */
namespace UI.Core.Helpers.Enums
{
    public enum IccidUnlockReturnCode : byte
    {
        Success = 0,
        InvalidCode = 1
    }
}
