/*
 * Provides one lazily created instance carrying the ASCII request ":cfg_default" with a carriage
 * return; Default builds it on first use and returns it afterwards.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class ResetToDefaultCommand : ICommand
    {
        private readonly byte[] _bytes;
        private static ResetToDefaultCommand? _default;

        public static ResetToDefaultCommand Default => _default ??= new ResetToDefaultCommand();

        private ResetToDefaultCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":cfg_default\r");
        }

        public byte[] Bytes => _bytes;
    }
}
