/*
 * Printable means space through tilde, codes 32 to 126, so tab and newline are excluded.
 */
namespace UI.Core.Helpers
{
    public static class AsciiHelper
    {
        public static bool IsPrintableCharacter(char character) => character >= ' ' && character <= '~';
    }
}
