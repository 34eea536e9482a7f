/*
 * Shows a notification of a given type with a message and header, plus details that default to
 * null, and lets the caller await its Result.
 */
using Configurator.Shared.Functional;
using System.Threading.Tasks;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Events.Notification
{
    public interface IAwaitableCallBackNotification
    {
        Task<Result> Start(NotificationType notificationType, string message, string header, string details = null);
    }
}
