/*
 * Serializes a file management request by putting a Command parameter that carries the command
 * byte before the given parameters, then concatenating each parameter's bytes.
 */
using System.Linq;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    /// <summary>
    /// Payload of a file management request: the command followed by its parameters.
    /// </summary>
    public sealed class FileManagement
    {
        private readonly FileManagementCommand _command;
        private readonly FileManagementParameter[] _parameters;

        public FileManagement(FileManagementCommand command, params FileManagementParameter[] parameters)
        {
            _command = command;
            _parameters = parameters;
        }

        public byte[] ToBytes()
        {
            var commandParameter = new FileManagementParameter(FileManagementRequestParameter.Command, FileManagementParameterValue<byte>.Create((byte)_command));
            // The command parameter always comes first, followed by the others in the order
            // passed; with no parameters, the result is the command parameter alone.
            return new[] { commandParameter }.Concat(_parameters).SelectMany(parameter => parameter.ToBytes()).ToArray();
        }
    }
}
