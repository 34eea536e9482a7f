/*
 * Names the current action: None, the default value 0, or connecting, updating, unlocking or
 * setting a password.
 */
namespace UI.Core.Communication.Models
{
    public enum TstCurrentAction
    {
        None,
        Connecting,
        Updating,
        Unlocking,
        SettingPassword
    }
}
