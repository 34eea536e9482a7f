/*
 * Group codes of extended status data, sent as 2-byte values.
 */
namespace UI.Core.Conventions
{
    public enum ExtendedStatusDataGroups : short
    {
        Gnss = 1,
        Gsm = 2,
        Io = 3
    }
}
