/*
 * Splits a sequence of parameters into one or more ":cfg_setparam:" requests of at most 1024 bytes
 * each, joining entries with semicolons and ending each request with a carriage return. Create is
 * a lazy iterator: the input is read only as the caller enumerates, and each command records how
 * many parameters it carries.
 */
using System.Collections.Generic;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.StoreConfiguration
{
    public sealed class SetParametersCommand : ICommand
    {
        private readonly byte[] _bytes;
        private readonly int _count;

        private SetParametersCommand(byte[] bytes, int count)
        {
            _bytes = bytes;
            _count = count;
        }

        public static IEnumerable<SetParametersCommand> Create(IEnumerable<SetParameter> parameters)
        {
            using var enumerator = parameters.GetEnumerator();
            // Empty input yields no command at all.
            if (!enumerator.MoveNext())
            {
                yield break;
            }

            var commandText = new StringBuilder(1024);
            commandText.Append(":cfg_setparam:");

            var count = 0;

            do
            {
                var parameter = enumerator.Current;
                // Null entries are skipped and not counted.
                if (parameter is { })
                {
                    var text = parameter.CommandText;

                    // The pending ";" is left out of this check because it becomes the "\r" when
                    // the command is flushed, so a flushed command never exceeds 1024 bytes.
                    if (commandText.Length + text.Length >= 1024)
                    {
                        // Remove last separator
                        commandText.Length -= 1;
                        commandText.Append("\r");

                        yield return new SetParametersCommand(Encoding.ASCII.GetBytes(commandText.ToString()), count);

                        commandText.Clear();
                        commandText.Append(":cfg_setparam:");
                        count = 0;
                    }

                    commandText.Append(text).Append(";");
                    count++;
                }
            } while (enumerator.MoveNext());

            // Example: "5:10" alone gives ":cfg_setparam:5:10" plus a carriage return with count
            // 1, the trailing ";" having been replaced.
            if (count != 0)
            {
                commandText.Length -= 1;
                commandText.Append("\r");

                yield return new SetParametersCommand(Encoding.ASCII.GetBytes(commandText.ToString()), count);
            }
        }


        public byte[] Bytes => _bytes;

        public int ParameterCount => _count;
    }
}
