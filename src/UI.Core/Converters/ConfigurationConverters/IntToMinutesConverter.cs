/*
 * Converts seconds to whole minutes and back; integer division truncates, so 119 becomes 1 and
 * converts back as 60.
 */
namespace UI.Core.Converters.ConfigurationConverters
{
    public sealed class IntToMinutesConverter
    {
        private const int SecondsPerMinute = 60;

        public int Convert(int seconds) => seconds / SecondsPerMinute;

        public int ConvertBack(int minutes) => minutes * SecondsPerMinute;
    }
}
