/*
 * Merges a dump file listing spread over several download responses into one FileDumpStructure.
 * Each frame is parsed as a DownloadFile payload. The first frame that fails to parse or carries a
 * nonzero return code stops the listing with a prefixed message. The root directory comes from the
 * last frame that carries one, while file names accumulate across frames in the order they arrive.
 */
using System.Collections.Generic;
using System.Linq;
using Configurator.Shared.Functional;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Class that parses the advanced responses listing the dump files.
    /// </summary>
    public sealed class CaptureDumpParser
    {
        private const short RootDirectoryId = 8;
        private const short FileNameId = 9;
        private readonly List<AdvancedResponse> _responses;

        public CaptureDumpParser(List<AdvancedResponse> responses)
        {
            _responses = responses;
        }

        public Result<FileDumpStructure> GetValue()
        {
            // An empty list passes this check and yields an empty root directory with no names.
            if (_responses == null)
            {
                return Result.Fail<FileDumpStructure>(GetErrorMessage("Dump listing responses are null"));
            }

            string rootDirectory = string.Empty;
            var fileNames = new List<string>();
            foreach (AdvancedResponse response in _responses)
            {
                var payload = FileManagementPayload.Parse(response, (byte)FileManagementCommand.DownloadFile);
                if (payload.IsFailure)
                {
                    return Result.Fail<FileDumpStructure>(GetErrorMessage(payload.Error));
                }

                if (payload.Value.ReturnCode != 0)
                {
                    return Result.Fail<FileDumpStructure>(GetErrorMessage(FileManagementPayload.GetReturnCodeValueIfError(payload.Value.ReturnCode)));
                }

                // A frame without a string root directory keeps the earlier value instead of
                // clearing it.
                rootDirectory = payload.Value.Get(RootDirectoryId) as string ?? rootDirectory;
                // OfType drops any entries that are not strings.
                fileNames.AddRange(payload.Value.GetAll(FileNameId).OfType<string>());
            }

            return Result.Ok(new FileDumpStructure(rootDirectory, fileNames));
        }

        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing dump files list. " + error;
        }
    }
}
