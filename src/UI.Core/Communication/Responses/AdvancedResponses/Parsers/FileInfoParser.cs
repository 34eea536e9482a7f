/*
 * Parses a file info reply into a DeviceFileInfo holding available space and maximum file size, or
 * into a failed Result with a prefixed message. A cursor i walks the payload one parameter at a
 * time: two id bytes, one skipped byte, then the value. Each id must equal its expected number
 * before its value is read. A nonzero return code stops parsing and is turned into text by
 * GetReturnCodeValueIfError, and every failure message passes through GetErrorMessage.
 */
using System;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Class that parses advanced responses as file info.
    /// </summary>
    public sealed class FileInfoParser
    {
        private readonly AdvancedResponse _response;

        /// <summary>
        /// Constructor for the <see cref="FileInfoParser"/>.
        /// </summary>
        /// <param name="response"><see cref="AdvancedResponse"/> object to parse.</param>
        public FileInfoParser(AdvancedResponse response)
        {
            _response = response;
        }

        /// <summary>
        /// Parses the specified <see cref="AdvancedResponse"/> object as file info.
        /// </summary>
        /// <returns>Function execution result with <see cref="DeviceFileInfo"/> as value if succeeded.</returns>
        public Result<DeviceFileInfo> GetValue()
        {
            // After this check the payload is indexed with no length check, so it must hold at
            // least 22 bytes; the last value read ends at index 21.
            if (_response == null || !_response.IsValid)
            {
                return Result.Fail<DeviceFileInfo>("Invalid response");
            }
            
            ByteToValueConverterFactory.Converter shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            ByteToValueConverterFactory.Converter intConverter = ByteToValueConverterFactory.Default.Get<int>();

            // Cursor positions as the code advances: 0 (answer type id), 3 (its value), 4 (return
            // code id), 7 (code), 8 (max size id), 11 (value), 15 (space id), 18 (value).
            int i = 0;

            // 'Answer type' is expected here.
            var answerTypeIdBytes = new byte[]
            {
                _response.Payload[i], _response.Payload[i + 1]
            };

            short answerTypeId = (short) shortConverter.Convert(answerTypeIdBytes);

            const int expectedAnswerTypeId = 1;

            if (answerTypeId != expectedAnswerTypeId)
            {
                return Result.Fail<DeviceFileInfo>(
                    GetErrorMessage($"Incorrect parameter received. Expected 'answer type', received (Id): {answerTypeId}")
                );
            }

            // Skips the two id bytes and the byte after them, landing on the answer type value at
            // offset 3.
            i += 3;

            byte answerType = _response.Payload[i];
            
            const byte expectedAnswerType = (byte)FileManagementCommand.FileInfo;

            // The value must equal the FileInfo command code, so a reply to another file command
            // is rejected here.
            if (answerType != expectedAnswerType)
            {
                return Result.Fail<DeviceFileInfo>(
                    GetErrorMessage($"Incorrect answer type value. Expected: {expectedAnswerType}, received: {answerType}")
                );
            }

            i++;
            
            // 'Return code' is expected here.
            
            var returnCodeIdBytes = new byte[]
            {
                _response.Payload[i], _response.Payload[i + 1]
            };

            short returnCodeId = (short) shortConverter.Convert(returnCodeIdBytes);

            const int expectedReturnCodeId = 2;

            if (returnCodeId != expectedReturnCodeId)
            {
                return Result.Fail<DeviceFileInfo>(
                    GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (Id): {returnCodeId}")
                );
            }

            i += 3;

            byte returnCode = _response.Payload[i];

            // Any nonzero code ends parsing. Codes 1, 2, 5 and 6 have descriptions; other codes
            // report the raw number.
            if (returnCode != 0)
            {
                return Result.Fail<DeviceFileInfo>(GetErrorMessage(GetReturnCodeValueIfError(returnCode)));
            }
            
            i++;
            
            // 'File max size' is expected here.
            
            var fileMaxSizeIdBytes = new byte[]
            {
                _response.Payload[i], _response.Payload[i + 1]
            };

            short fileMaxSizeId = (short) shortConverter.Convert(fileMaxSizeIdBytes);

            // Id 7 marks the four-byte maximum file size, read at offsets 11-14 and converted as a
            // signed int.
            const int expectedFileMaxSizeId = 7;

            if (fileMaxSizeId != expectedFileMaxSizeId)
            {
                return Result.Fail<DeviceFileInfo>(
                    GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (Id): {fileMaxSizeId}")
                );
            }

            i += 3;

            var fileMaxSizeBytes = new byte[]
            {
                _response.Payload[i], 
                _response.Payload[i + 1], 
                _response.Payload[i + 2], 
                _response.Payload[i + 3]
            };

            int fileMaxSize = (int) intConverter.Convert(fileMaxSizeBytes);

            i += 4;
            
            // 'Available space' is expected here.
            
            var availableSpaceIdBytes = new byte[]
            {
                _response.Payload[i], _response.Payload[i + 1]
            };

            short availableSpaceId = (short) shortConverter.Convert(availableSpaceIdBytes);

            // Id 12 marks available space, read at offsets 18-21. Nothing after it is read, so
            // extra trailing bytes are ignored.
            const int expectedAvailableSpaceId = 12;

            if (availableSpaceId != expectedAvailableSpaceId)
            {
                return Result.Fail<DeviceFileInfo>(
                    GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (Id): {availableSpaceId}")
                );
            }

            i += 3;

            var availableSpaceBytes = new byte[]
            {
                _response.Payload[i], 
                _response.Payload[i + 1], 
                _response.Payload[i + 2], 
                _response.Payload[i + 3]
            };

            int availableSpace = (int) intConverter.Convert(availableSpaceBytes);

            // Mind the argument order: available space comes first, then the maximum file size.
            return Result.Ok(new DeviceFileInfo(availableSpace, fileMaxSize));
        }
        
        /// <summary>
        /// Maps a nonzero return code to a description; the payload byte widens to short at the
        /// call.
        /// </summary>
        private string GetReturnCodeValueIfError(short returnCode)
        {
            switch (returnCode)
            {
                case 1:
                    return "General error. Sent if there is not enough information to describe error.";
                case 2:
                    return "File already exists. Delete old file before sending new one";
                case 5:
                    return "Wrong parameters were passed to request";
                case 6:
                    return "There is not enough space to upload file";
                default:
                    return $"Unexpected return code: {returnCode}";
            }
        }
        
        /// <summary>
        /// Puts one common sentence in front of every failure text from this parser.
        /// </summary>
        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing file upload ACK. " + error;
        }
    }
}
