/*
 * Status parameter ids as 16-bit values; StatusProtocolFeatures is 0x0310.
 */
namespace UI.Core.Helpers.Enums
{
    public enum DeviceStatusParameterId : short
    {
        StatusProtocolFeatures = 0x0310
    }
}
