/*
 * Turns a device answer to a remove-file request into a plain success or failure Result.
 * FileManagementPayload first parses the parameters and checks that the echoed answer type is
 * RemoveFile. Any nonzero return code is then treated as failure and mapped to readable text. Both
 * failure paths share the same message prefix.
 */
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Class that parses advanced responses as file delete ACK.
    /// </summary>
    public sealed class FileDeleteAckParser
    {
        private readonly AdvancedResponse _response;

        public FileDeleteAckParser(AdvancedResponse response)
        {
            _response = response;
        }

        public Result GetValue()
        {
            var payload = FileManagementPayload.Parse(_response, (byte)FileManagementCommand.RemoveFile);
            if (payload.IsFailure)
            {
                return Result.Fail(GetErrorMessage(payload.Error));
            }

            // Zero is the only success code; for example, code 3 fails with "File was not found"
            // after the common prefix.
            if (payload.Value.ReturnCode != 0)
            {
                return Result.Fail(GetErrorMessage(FileManagementPayload.GetReturnCodeValueIfError(payload.Value.ReturnCode)));
            }

            return Result.Ok();
        }

        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing file delete ACK. " + error;
        }
    }
}
