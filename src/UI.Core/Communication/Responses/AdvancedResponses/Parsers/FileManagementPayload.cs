/*
 * Splits the payload of a file management answer into id/value parameters and checks that it is
 * the expected answer. Parse walks the bytes once: it reads each header, asks the converter
 * factory for the value type's converter and size, then copies and converts the value. Any
 * truncation or unknown type stops the walk with a failed Result. After parsing, the answer type
 * must match the caller's command and a return code must be present, so callers such as the delete
 * ACK parser can read ReturnCode directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Parameters of a file management answer: [id: 2 bytes][type: 1 byte][value], variable-size values led by their length byte.
    /// </summary>
    internal sealed class FileManagementPayload
    {
        private const short AnswerTypeId = 1;
        private const short ReturnCodeId = 2;
        /// <summary>
        /// Kept as a list rather than a dictionary, so repeated ids and their arrival order
        /// survive; Get returns the first match and GetAll returns every match.
        /// </summary>
        private readonly List<KeyValuePair<short, object>> _parameters;

        private FileManagementPayload(List<KeyValuePair<short, object>> parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Instances come only from Parse, which refuses payloads without a return code, so this
        /// reads a received value. Convert.ToInt32 widens whatever numeric type the converter
        /// produced.
        /// </summary>
        public int ReturnCode => Convert.ToInt32(Get(ReturnCodeId));

        public object Get(short id)
        {
            // For a missing id, FirstOrDefault yields a default pair whose Value is null; Parse
            // relies on that null to detect absent parameters.
            return _parameters.FirstOrDefault(parameter => parameter.Key == id).Value;
        }

        public IEnumerable<object> GetAll(short id)
        {
            return _parameters.Where(parameter => parameter.Key == id).Select(parameter => parameter.Value);
        }

        public static Result<FileManagementPayload> Parse(AdvancedResponse response, byte expectedAnswerType)
        {
            if (response == null || !response.IsValid)
            {
                return Result.Fail<FileManagementPayload>("Invalid response");
            }

            byte[] payload = response.Payload;
            var parameters = new List<KeyValuePair<short, object>>();
            int index = 0;
            while (index < payload.Length)
            {
                // Each header takes 3 bytes: a 2-byte id and a 1-byte type code.
                if (index + 3 > payload.Length)
                {
                    return Result.Fail<FileManagementPayload>("Truncated parameter header");
                }

                short id = EndianBitConverter.ToInt16(payload, index);
                ByteToValueConverterFactory.Converter converter = ByteToValueConverterFactory.Default.Get(payload[index + 2]);
                if (!converter.CanConvert)
                {
                    return Result.Fail<FileManagementPayload>($"Unknown type {payload[index + 2]} of parameter (Id): {id}");
                }

                index += 3;
                // A converter size of 0 marks a variable-size value whose length is the next byte;
                // for example, a length byte of 5 means 5 value bytes follow. If the header ends
                // the payload, size stays 0 and an empty value is converted.
                int size = converter.Size == 0 && index < payload.Length ? payload[index++] : converter.Size;
                // The value must fit inside what is left of the payload, or parsing fails instead
                // of reading past the end.
                if (index + size > payload.Length)
                {
                    return Result.Fail<FileManagementPayload>($"Truncated value of parameter (Id): {id}");
                }

                var value = new byte[size];
                Buffer.BlockCopy(payload, index, value, 0, size);
                parameters.Add(new KeyValuePair<short, object>(id, converter.Convert(value)));
                index += size;
            }

            var result = new FileManagementPayload(parameters);
            object answerType = result.Get(AnswerTypeId);
            // The answer type is compared as an int, so a byte, short or int parameter with an
            // equal value all match the expected command.
            if (answerType == null || Convert.ToInt32(answerType) != expectedAnswerType)
            {
                return Result.Fail<FileManagementPayload>($"Incorrect answer type value. Expected: {expectedAnswerType}, received: {answerType}");
            }

            if (result.Get(ReturnCodeId) == null)
            {
                return Result.Fail<FileManagementPayload>("Return code was not received");
            }

            return Result.Ok(result);
        }

        /// <summary>
        /// Maps nonzero return codes to messages. Zero is not listed, so passing it yields the
        /// "Unexpected return code" text.
        /// </summary>
        public static string GetReturnCodeValueIfError(int returnCode)
        {
            switch (returnCode)
            {
                case 1:
                    return "General error. Sent if there is not enough information to describe error.";
                case 2:
                    return "File already exists. Delete old file before sending new one";
                case 3:
                    return "File was not found";
                case 4:
                    return "Wrong path was specified";
                case 5:
                    return "Wrong parameters were passed to request";
                case 6:
                    return "There is not enough space to upload file";
                default:
                    return $"Unexpected return code: {returnCode}";
            }
        }
    }
}
