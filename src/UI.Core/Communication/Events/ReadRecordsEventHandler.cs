/*
 * Delegate for record-reading events, receiving the sender and a ReadRecordsEventArgs.
 */
namespace UI.Core.Communication.Events
{
    public delegate void ReadRecordsEventHandler(object sender, ReadRecordsEventArgs args);
}
