/*
 * Sensor kinds, with implicit values 0 for LLS and 1 for Dallas.
 */
namespace UI.Core.Helpers.Enums
{
    public enum SensorType
    {
        LLS,
        Dallas
    }
}
