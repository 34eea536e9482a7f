/*
 * Says whether an item depends on the configuration or on the device; Configuration is the default
 * value.
 */
namespace UI.Core.Controls
{
    public enum DependOn
    {
        Configuration,
        Device
    }
}
