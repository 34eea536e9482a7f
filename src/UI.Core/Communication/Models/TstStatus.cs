/*
 * Lock state in which Unlocked is 0, so a default TstStatus reads as Unlocked.
 */
namespace UI.Core.Communication.Models
{
    public enum TstStatus
    {
        Unlocked,
        Locked,
    }
}
