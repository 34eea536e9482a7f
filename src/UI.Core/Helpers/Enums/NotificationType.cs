/*
 * Notification severity, from Info (0) through Error (2) in declaration order.
 */
namespace UI.Core.Helpers.Enums
{
    public enum NotificationType
    {
        Info,
        Warning,
        Error
    }
}
