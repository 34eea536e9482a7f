/*
 * One-byte result of an ICCID bind; zero means success and one means failure.
 */
namespace UI.Core.Helpers.Enums
{
    public enum IccidBindReturnCode : byte
    {
        Success = 0,
        Failed = 1
    }
}
