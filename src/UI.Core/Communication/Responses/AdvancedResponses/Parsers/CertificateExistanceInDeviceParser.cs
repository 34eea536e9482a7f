/*
 * Reads one DownloadFile response to learn whether a certificate is on the device. Return code 0
 * yields the file size as invariant-culture text and code 3 yields an empty string. Any other
 * code, or a payload that fails to parse, yields a failed Result with a prefixed message.
 */
using System;
using System.Globalization;
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Class that parses advanced responses as certificate existence: the file size as text, empty when there is no such file.
    /// </summary>
    public sealed class CertificateExistanceInDeviceParser
    {
        private const short FileSizeId = 4;
        private const int FileNotFound = 3;
        private readonly AdvancedResponse _response;

        public CertificateExistanceInDeviceParser(AdvancedResponse response)
        {
            _response = response;
        }

        public Result<string> GetValue()
        {
            var payload = FileManagementPayload.Parse(_response, (byte)FileManagementCommand.DownloadFile);
            if (payload.IsFailure)
            {
                return Result.Fail<string>(GetErrorMessage(payload.Error));
            }

            switch (payload.Value.ReturnCode)
            {
                case 0:
                    // A size of 2048 becomes "2048" whatever the current culture; a missing size
                    // parameter gives Convert.ToString(null), an empty string, which reads the
                    // same as file not found.
                    return Result.Ok(Convert.ToString(payload.Value.Get(FileSizeId), CultureInfo.InvariantCulture));
                case FileNotFound:
                    return Result.Ok(string.Empty);
                default:
                    return Result.Fail<string>(GetErrorMessage(FileManagementPayload.GetReturnCodeValueIfError(payload.Value.ReturnCode)));
            }
        }

        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing certificate existence. " + error;
        }
    }
}
