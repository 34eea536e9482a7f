/*
 * Encodes a group as the two bytes of its short value through the project's endian converter; for
 * example, Io encodes the value 3.
 */
using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Helpers.Extensions
{
    public static class ExtendedStatusDataGroupsExtensions
    {
        public static byte[] Value(this ExtendedStatusDataGroups group) => EndianBitConverter.GetBytes((short)group);
    }
}
