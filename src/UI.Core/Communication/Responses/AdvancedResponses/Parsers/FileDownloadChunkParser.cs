using System;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Class that parses advanced responses as file download chunk.
    /// </summary>
    public sealed class FileDownloadChunkParser
    {
        private readonly AdvancedResponse _response;

        /// <summary>
        /// Constructor for the <see cref="FileDownloadChunkParser"/>.
        /// </summary>
        /// <param name="response"><see cref="AdvancedResponse"/> object to parse.</param>
        public FileDownloadChunkParser(AdvancedResponse response)
        {
            _response = response;
        }

        /// <summary>
        /// Parses the specified <see cref="AdvancedResponse"/> object as file download chunk.
        /// </summary>
        /// <returns>Function execution result with <see cref="DownloadChunk"/> as value if succeeded.</returns>
        public Result<DownloadChunk> GetValue()
        {
            if (_response == null || !_response.IsValid)
            {
                return Result.Fail<DownloadChunk>("Invalid response");
            }

            ByteToValueConverterFactory.Converter uintConverter = ByteToValueConverterFactory.Default.Get<uint>();

            var idBytes = new byte[4];
            Buffer.BlockCopy(_response.Payload, 0, idBytes, 0, 4);
            uint id = (uint)uintConverter.Convert(idBytes);

            var data = new byte[_response.PayloadLength - 4];
            Buffer.BlockCopy(_response.Payload, 4, data, 0, data.Length);

            return Result.Ok(new DownloadChunk(id, data));
        }
    }
}
