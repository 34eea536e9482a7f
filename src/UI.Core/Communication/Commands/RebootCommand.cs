/*
 * Exposes one eagerly created instance, built during static initialization, whose bytes are
 * ".reset" and a carriage return.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class RebootCommand: ICommand
    {
        public static readonly RebootCommand Default = new RebootCommand();

        private RebootCommand()
        {
            Bytes = Encoding.ASCII.GetBytes(".reset\r");
        }

        public byte[] Bytes { get; }
    }
}
