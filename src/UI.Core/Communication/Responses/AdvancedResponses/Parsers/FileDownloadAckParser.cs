/*
 * Reads a file download ACK payload at fixed offsets into a DownloadItem, or into a failed Result
 * with a message. The payload is a run of parameters, each made of a two-byte id, one byte that is
 * not read here, then the value. Each id is checked against its expected number before its value
 * is used. The answer type must be the download-file command, and the return code must be 0 before
 * the data fields are read; other return codes map to fixed messages. The constructor only stores
 * the response, and GetValue does all the parsing.
 */
using System;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Class that parses advanced responses as file download ACK.
    /// </summary>
    public sealed class FileDownloadAckParser
    {
        /// <summary>
        /// The response given to the constructor; it may be null, which GetValue reports as a
        /// failed result.
        /// </summary>
        private readonly AdvancedResponse _response;

        /// <summary>
        /// Constructor for the <see cref="FileDownloadAckParser"/>.
        /// </summary>
        /// <param name="response"><see cref="AdvancedResponse"/> object to parse.</param>
        public FileDownloadAckParser(AdvancedResponse response)
        {
            _response = response;
        }

        /// <summary>
        /// Parses the specified <see cref="AdvancedResponse"/> object as file download ACK.
        /// </summary>
        /// <returns>Function execution result with <see cref="DownloadItem"/> as value if succeeded.</returns>
        public Result<DownloadItem> GetValue()
        {
            // Null and invalid responses fail before any byte is read. After this check the
            // payload is read by offset with no length check, so a successful parse needs at least
            // 32 bytes, because the chunk identifier ends at index 31.
            if (_response == null || !_response.IsValid)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }

            // The converters come from the shared default factory and turn the copied id and value
            // bytes into the numbers compared below.
            ByteToValueConverterFactory.Converter shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            ByteToValueConverterFactory.Converter ushortConverter = ByteToValueConverterFactory.Default.Get<ushort>();
            ByteToValueConverterFactory.Converter uintConverter = ByteToValueConverterFactory.Default.Get<uint>();

            const int expectedAnswerTypeId = 1;
            var answerTypeIdBytes = new byte[2];
            // Header layout: answer type id at 0-1 with its value at 3, and return code id at 4-5
            // with its value at 7. Bytes 2 and 6 lie between each id and its value and are
            // skipped.
            Buffer.BlockCopy(_response.Payload, 0, answerTypeIdBytes, 0, 2);

            short answerTypeId = (short)shortConverter.Convert(answerTypeIdBytes);

            if (answerTypeId != expectedAnswerTypeId)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }

            const byte expectedAnswerType = (byte)FileManagementCommand.DownloadFile;
            // Offset 3 holds the answer type value, which must match the DownloadFile command code
            // or the response is rejected.
            if (_response.Payload[3] != expectedAnswerType)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }

            const int expectedReturnCodeId = 2;
            var returnCodeIdBytes = new byte[2];
            Buffer.BlockCopy(_response.Payload, 4, returnCodeIdBytes, 0, 2);

            short returnCodeId = (short)shortConverter.Convert(returnCodeIdBytes);

            if (returnCodeId != expectedReturnCodeId)
            {
                return Result.Fail<DownloadItem>("Invalid response");
            }

            // Only code 0 goes on to the data fields. Codes with no case, such as 2, fall to the
            // default message, which also shows the raw code.
            byte returnCode = _response.Payload[7];

            switch (returnCode)
            {
                case 0:
                    // Success layout, with one skipped byte after each id: total id at 8-9 and
                    // value at 11-14, packet size id at 15-16 and value at 18-19, hash id at 20-21
                    // and value at 23-24, chunk id at 25-26 and value at 28-31.
                    const int expectedTransferredTotalValueId = 4;
                    var transferredTotalValueIdBytes = new byte[2];
                    Buffer.BlockCopy(_response.Payload, 8, transferredTotalValueIdBytes, 0, 2);

                    short transferredTotalValueId = (short)shortConverter.Convert(transferredTotalValueIdBytes);

                    if (transferredTotalValueId != expectedTransferredTotalValueId)
                    {
                        return Result.Fail<DownloadItem>("Invalid response");
                    }

                    var transferredTotalBytes = new byte[4];
                    Buffer.BlockCopy(_response.Payload, 11, transferredTotalBytes, 0, 4);

                    uint transferredTotal = (uint)uintConverter.Convert(transferredTotalBytes);

                    const int expectedMaxPacketSizeId = 5;
                    var maxPacketSizeIdBytes = new byte[2];
                    Buffer.BlockCopy(_response.Payload, 15, maxPacketSizeIdBytes, 0, 2);

                    short maxPacketSizeId = (short)shortConverter.Convert(maxPacketSizeIdBytes);

                    if (maxPacketSizeId != expectedMaxPacketSizeId)
                    {
                        return Result.Fail<DownloadItem>("Invalid response");
                    }

                    var maxPacketSizeBytes = new byte[2];
                    Buffer.BlockCopy(_response.Payload, 18, maxPacketSizeBytes, 0, 2);

                    ushort maxPacketSize = (ushort)ushortConverter.Convert(maxPacketSizeBytes);

                    const int expectedMd5HashId = 6;
                    var md5HashIdBytes = new byte[2];
                    Buffer.BlockCopy(_response.Payload, 20, md5HashIdBytes, 0, 2);

                    short md5HashId = (short)shortConverter.Convert(md5HashIdBytes);

                    if (md5HashId != expectedMd5HashId)
                    {
                        return Result.Fail<DownloadItem>("Invalid response");
                    }

                    // Exactly two bytes, at 23 and 24, are copied as the hash bytes passed to
                    // DownloadItem, with no conversion.
                    var md5HashBytes = new byte[2];
                    Buffer.BlockCopy(_response.Payload, 23, md5HashBytes, 0, 2);

                    const int expectedFileChunkIdentifierId = 7;
                    var fileChunkIdentifierIdBytes = new byte[2];
                    Buffer.BlockCopy(_response.Payload, 25, fileChunkIdentifierIdBytes, 0, 2);

                    short fileChunkIdentifierId = (short)shortConverter.Convert(fileChunkIdentifierIdBytes);

                    if (fileChunkIdentifierId != expectedFileChunkIdentifierId)
                    {
                        return Result.Fail<DownloadItem>("Invalid response");
                    }

                    var fileChunkIdentifierBytes = new byte[4];
                    Buffer.BlockCopy(_response.Payload, 28, fileChunkIdentifierBytes, 0, 4);

                    uint fileChunkIdentifier = (uint)uintConverter.Convert(fileChunkIdentifierBytes);

                    // The item is built only after every id has matched; any mismatch above
                    // returns the generic 'Invalid response' instead.
                    return Result.Ok(
                        new DownloadItem(transferredTotal, maxPacketSize, fileChunkIdentifier, md5HashBytes)
                    );

                case 1:
                    return Result.Fail<DownloadItem>("General error");

                case 3:
                    return Result.Fail<DownloadItem>("File was not found");

                case 4:
                    return Result.Fail<DownloadItem>("Wrong download path was specified");

                case 5:
                    return Result.Fail<DownloadItem>("One or more incorrect parameters were passed");

                default:
                    // The message shows the return code in decimal, next to a fixed command id
                    // text.
                    return Result.Fail<DownloadItem>(
                        $"Unexpected return code was received. Code ID - {returnCode}, command ID - 0x0029"
                    );
            }
        }
    }
}
