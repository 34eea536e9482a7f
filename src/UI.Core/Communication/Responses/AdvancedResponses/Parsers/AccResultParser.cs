/*
 * Turns a list of accelerometer frames into one AccResult per frame, keeping the frame order. The
 * first frame whose length does not fit fails the whole parse, and an empty list gives an empty
 * successful result.
 */
using System;
using System.Collections.Generic;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Each accelerometer frame: UTC seconds since 1970 (8), then X, Y, Z (2 each) per sample.
    /// </summary>
    internal sealed class AccResultParser
    {
        private readonly List<AdvancedResponse> _responses;

        public AccResultParser(List<AdvancedResponse> responses)
        {
            _responses = responses;
        }

        public Result<List<AccResult>> GetValue()
        {
            var results = new List<AccResult>();
            foreach (var response in _responses)
            {
                // Valid lengths are 8 plus a multiple of 6: 8 gives a timestamp with no samples,
                // 20 gives two samples, and 12 fails.
                if (response.PayloadLength < 8 || (response.PayloadLength - 8) % 6 != 0)
                {
                    return Result.Fail<List<AccResult>>("Invalid acc data length");
                }

                var coordinates = new List<AccCoordinate>();
                // Sample i starts at offset 8 + 6i, with X at that offset, Y two bytes later and Z
                // four bytes later.
                for (var index = 8; index < response.PayloadLength; index += 6)
                {
                    coordinates.Add(new AccCoordinate(
                        EndianBitConverter.ToInt16(response.Payload, index),
                        EndianBitConverter.ToInt16(response.Payload, index + 2),
                        EndianBitConverter.ToInt16(response.Payload, index + 4)));
                }

                // The first 8 bytes are read as signed 64-bit seconds and converted to a UTC
                // DateTime.
                var dateTime = DateTimeOffset.FromUnixTimeSeconds(EndianBitConverter.ToInt64(response.Payload, 0)).UtcDateTime;
                results.Add(new AccResult(dateTime, coordinates));
            }

            return Result.Ok(results);
        }
    }
}
