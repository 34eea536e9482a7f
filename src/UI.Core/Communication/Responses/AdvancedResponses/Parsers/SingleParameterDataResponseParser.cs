/*
 * Reads the status protocol features value from a single-parameter reply and returns it as a long,
 * or returns a failed Result with a prefixed message. The payload must start with the
 * StatusProtocolFeatures parameter id in bytes 0-1, followed by a data type byte of 7 at index 2.
 * The value then follows as eight bytes from index 3, so at least 11 bytes are needed.
 */
using System;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public static class SingleParameterDataResponseParser
    {
        public static Result<long> GetValue(AdvancedResponse response)
        {
            // Null and invalid responses fail before the payload is read, and both messages go
            // through GetErrorMessage.
            if(response == null)
                return Result.Fail<long>(GetErrorMessage("Response is null"));
            
            if (!response.IsValid)
                return Result.Fail<long>(GetErrorMessage("Invalid response"));
            
            ByteToValueConverterFactory.Converter shortConverter = ByteToValueConverterFactory.Default.Get<short>();
            const int expectedParameterId = (int)DeviceStatusParameterId.StatusProtocolFeatures;
            var bytes = new byte[]
            {
                response.Payload[0], response.Payload[1]
            };
            short parameterId = (short) shortConverter.Convert(bytes);
            
            if (parameterId != expectedParameterId)
            {
                return Result.Fail<long>(
                    GetErrorMessage($"Incorrect parameter received. Expected 'Status Transfer Protocol Features', received (Id): {parameterId}")
                );
            }

            byte typeId = response.Payload[2];
            if (typeId != 0x07)
            {
                return Result.Fail<long>(GetErrorMessage($"Incorrect data type. Expected 7, received (Id): {typeId}"));
            }

            // The value is read with the serial port endian converter, not the factory converter
            // used for the id.
            var statusProtocolFeatures = SerialPortWrapper.EndianBitConverter.ToInt64(response.Payload, 3);

            return Result.Ok(statusProtocolFeatures);
        }
        
        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing single parameter data ACK. " + error;
        }
    }
}
