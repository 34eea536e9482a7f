/*
 * States reported while reading records, from Initializing and Transmiting to TransmittionEnd,
 * plus count messages; Error is value 0, so a default ReadRecordsState is Error.
 */
namespace UI.Core.Communication.Events
{
    public enum ReadRecordsState
    {
        Error,
        Initializing,
        Transmiting,
        TransmittionEnd,

        #region These messages are used to frequently ask records with specified time range.
        TotalRecordsCount,
        CorruptedRecordsCount,
        ValidRecordsCount,
        #endregion These messages are used to frequently ask records with specified time range.
    }
}
