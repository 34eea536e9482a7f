/*
 * Outcomes of reading program numbers; InvalidResponse is 0, the default.
 */
namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public enum ProgramNumberState
    {
        InvalidResponse,

        CanBusNotConnected,

        AutoScanStarted,

        AutoScanInProgress,

        Complete,
        Timeout
    }
}
