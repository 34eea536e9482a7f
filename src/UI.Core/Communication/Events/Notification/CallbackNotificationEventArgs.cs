/*
 * Event data for a question put to a subscriber: message, caption and details text plus two
 * callbacks that carry the answer back.
 */
using System;

namespace UI.Core.Communication.Events.Notification
{
    public class CallbackNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Private, so instances come only from YesNo, which passes its arguments through
        /// unchanged.
        /// </summary>
        private CallbackNotificationEventArgs(string message, string caption, string details, Action<string> yes, Action no)
        {
            Message = message;
            Caption = caption;
            Details = details;
            Yes = yes;
            No = no;
        }

        public string Message { get; }
        public string Caption { get; }
        public string Details { get; }

        // The subscriber answers by calling one of the two; Yes may carry the answer's text.
        public Action<string> Yes { get; }
        public Action No { get; }

        public static CallbackNotificationEventArgs YesNo(string message, string caption, string details, Action<string> yes, Action no)
        {
            return new CallbackNotificationEventArgs(message, caption, details, yes, no);
        }
    }
}
