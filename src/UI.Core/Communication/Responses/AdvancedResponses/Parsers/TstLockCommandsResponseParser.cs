using System.Linq;
using Configuration.Generator.Extensions;
using Configurator.Shared.Functional;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Turns a two-byte lock-command reply into a Result&lt;int&gt; using only the second byte.
    /// Status 0x10 is success, codes 0x01 to 0x04 map to specific failure messages, and any other
    /// value is reported as an unknown error. The first byte is never inspected.
    /// </summary>
    public static class TstLockCommandsResponseParser
    {
        public static Result<int> GetValue(AdvancedResponse response)
        {
            if (!response.IsValid)
                return Result.Fail<int>("Invalid response");

            if (response.PayloadLength != 2)
                return Result.Fail<int>("Invalid payload length");

            // A payload of {any, 0x03} gives "Invalid password"; {any, 0x00} falls to the default
            // branch.
            switch (response.Payload[1])
            {
                case 0x01:
                    return Result.Fail<int>("Lock not discovered");
                case 0x02:
                    return Result.Fail<int>("No response from lock");
                case 0x03:
                    return Result.Fail<int>("Invalid password");
                case 0x04:
                    return Result.Fail<int>("Unknown error");
                case 0x10:
                    // Returns the status byte itself, so a successful result always holds 16.
                    return Result.Ok((int)response.Payload[1]);
                default:
                    return Result.Fail<int>("Unknown error");
            }
        }
    }
}
