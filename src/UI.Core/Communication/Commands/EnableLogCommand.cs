/*
 * Supplies a shared instance whose ASCII bytes are ".log:1" plus a carriage return, differing from
 * the ".log:0" command only in its digit.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class EnableLogCommand : ICommand
    {
        private readonly byte[] _bytes;

        public byte[] Bytes => _bytes;

        private static EnableLogCommand? _default;

        public static EnableLogCommand Default => _default ??= new EnableLogCommand();

        private EnableLogCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(".log:1\r");
        }
    }
}
