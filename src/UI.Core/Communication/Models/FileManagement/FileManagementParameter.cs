/*
 * Serializes one request parameter as its two-byte id from EndianBitConverter, followed by the
 * value's type code and data.
 */
using System.Linq;
using SerialPortWrapper;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    /// <summary>
    /// One parameter of a file management request: [id: 2 bytes][type: 1 byte][value].
    /// </summary>
    public sealed class FileManagementParameter
    {
        private readonly FileManagementRequestParameter _id;
        private readonly FileManagementParameterValue _value;

        public FileManagementParameter(FileManagementRequestParameter id, FileManagementParameterValue value)
        {
            _id = id;
            _value = value;
        }

        public byte[] ToBytes()
        {
            // The value bytes already start with their type code, so nothing is inserted between
            // the id and the value.
            return EndianBitConverter.GetBytes((ushort)_id).Concat(_value.ToBytes()).ToArray();
        }
    }
}
