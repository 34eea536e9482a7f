/*
 * Checks an upload ACK and returns the one-byte value of its 'number of frames before ACK'
 * parameter. It reads the same layout of id, skipped byte and value as the other file parsers:
 * answer type at 0-3, return code at 4-7, frame count id at 8-9 and its value at 11. A nonzero
 * return code or any id or answer type mismatch returns a failed Result instead. The constructor
 * only stores the response.
 */
using System;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    internal sealed class UploadParser
    {
        private readonly AdvancedResponse _advancedResponse;

        public UploadParser(AdvancedResponse advancedResponse)
        {
            _advancedResponse = advancedResponse;
        }

        public Result<byte> GetValue()
        {
            // A null response fails here rather than throwing. After the validity check the
            // payload must hold at least 12 bytes.
            if (_advancedResponse == null)
                return Result.Fail<byte>(GetErrorMessage("Uploading response is null"));

            if (!_advancedResponse.IsValid)
                return Result.Fail<byte>(GetErrorMessage("Invalid uploading response"));

            ByteToValueConverterFactory.Converter shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            var index = 0;

            const int expectedAnswerTypeId = 1;
            var answerTypeIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, 0, answerTypeIdBytes, 0, 2);

            short answerTypeId = (short)shortConverter.Convert(answerTypeIdBytes);
            if (answerTypeId != expectedAnswerTypeId)
                return Result.Fail<byte>(GetErrorMessage($"Incorrect parameter received. Expected 'answer type', received (Id): {answerTypeId}"));

            // index tracks the read position: 3 after skipping the id and the byte after it, then
            // 4, 7, 8 and finally 11.
            index += 3;

            // The answer type must be the UploadFile command code, so a reply to another file
            // command is rejected.
            const int expectedAnswerType = (int)FileManagementCommand.UploadFile;

            byte answerType = _advancedResponse.Payload[index];
            if (answerType != expectedAnswerType)
                return Result.Fail<byte>(GetErrorMessage($"Incorrect answer type value. Expected: {expectedAnswerType}, received: {answerType}"));

            index += 1;
            
            const int expectedReturnCodeId = 2;
            var returnCodeIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, index, returnCodeIdBytes, 0, 2);

            short returnCodeId = (short)shortConverter.Convert(returnCodeIdBytes);
            if (returnCodeId != expectedReturnCodeId)
                return Result.Fail<byte>(GetErrorMessage($"Incorrect parameter received. Expected 'return code', received (Id): {returnCodeId}"));

            index += 3;

            byte returnCode = _advancedResponse.Payload[index];
            // Nonzero codes stop here. Codes 1, 2, 5 and 6 get descriptions; any other value is
            // reported as a number.
            if (returnCode != 0)
            {
                return Result.Fail<byte>(GetErrorMessage(GetReturnCodeValueIfError(returnCode)));
            }

            index += 1;
            
            const int expectedNumberOfFramesBeforeAckId = 3;
            var numberOfFramesBeforeAckIdBytes = new byte[2];
            Buffer.BlockCopy(_advancedResponse.Payload, index, numberOfFramesBeforeAckIdBytes, 0, 2);

            short numberOfFramesBeforeAckId = (short)shortConverter.Convert(numberOfFramesBeforeAckIdBytes);
            // Id 3 marks the frame count parameter; any other id ends parsing.
            if (numberOfFramesBeforeAckId != expectedNumberOfFramesBeforeAckId)
                return Result.Fail<byte>($"Incorrect parameter received. Expected 'number of frames before ACK', received (Id): {numberOfFramesBeforeAckId}");

            index += 3;
            
            byte numberOfFramesBeforeAck = _advancedResponse.Payload[index];
            
            // Only the single byte at offset 11 is returned; later payload bytes are not read.
            return Result.Ok(numberOfFramesBeforeAck);
        }

        /// <summary>
        /// Turns a nonzero return code into a description; the byte argument widens to short.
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
        /// Adds the shared upload-ACK prefix to failure texts.
        /// </summary>
        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing file upload ACK. " + error;
        }
    }
}
