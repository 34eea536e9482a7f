/*
 * Reads the reply to an acc start request, which must be a single byte. Zero means memory
 * allocation failed and gives a translated failure message; any other value is success. An
 * exception raised while converting the byte is swallowed and reported as a generic invalid
 * response.
 */
using System;
using Configurator.Shared.Functional;
using Jalterex.Wpf.Localization;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    internal sealed class StartAccResponseParser
    {
        private readonly AdvancedResponse _response;

        public StartAccResponseParser(AdvancedResponse response)
        {
            _response = response;
        }

        public Result GetValue()
        {
            // Both the declared payload length and the actual array length must be one.
            if (_response.PayloadLength != 1 || _response.Payload.Length != 1)
            {
                return Result.Fail("Acc start invalid length");
            }

            try
            {
                // A converted value of 0 fails with the translated
                // "notification.memory_allocate_fail" text; for example, byte 5 returns Ok.
                return SerialPortWrapper.EndianBitConverter.ToByte(_response.Payload) == 0
                    ? Result.Fail(LanguageDictionary.Current.Translate("notification.memory_allocate_fail",
                        null, "Failed to allocate memory"))
                    : Result.Ok();
            }
            catch (Exception)
            {
                // ignored
            }

            return Result.Fail("Invalid acc start response");
        }
    }
}
