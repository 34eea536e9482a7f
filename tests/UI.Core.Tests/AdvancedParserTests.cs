/*
 * Checks the advanced-response parsers and value converters against frames built in memory, with
 * no device or link involved. Frame builds every input with the same layout and checksum, so cases
 * differ only in payload, response id and a corrupted CRC.
 */
using System;
using System.Linq;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Helpers.Enums;
using Xunit;
using ResponseId = UI.Core.Helpers.Enums.AdvancedCommand.ResponseId;

namespace UI.Core.Tests
{
    public sealed class AdvancedParserTests
    {
        /// <summary>
        /// Lays out the word 0x10000, then a body of the word 7, the response id, the payload
        /// length and the payload, then a CRC-16 of the body alone, so the leading word is outside
        /// the checksum.
        /// </summary>
        internal static AdvancedResponse Frame(string payloadHex, ResponseId id = ResponseId.Ack, bool badCrc = false)
        {
            var payload = Convert.FromHexString(payloadHex);
            var body = EndianBitConverter.GetBytes(7u).Concat(EndianBitConverter.GetBytes((ushort)id))
                .Concat(EndianBitConverter.GetBytes((ushort)payload.Length)).Concat(payload).ToArray();
            // XOR with 1 flips only the lowest checksum bit, so a bad frame differs from a good
            // one in that bit alone.
            var crc = (ushort)(Crc16.ComputeChecksum(body) ^ (badCrc ? 1 : 0));
            return new AdvancedResponse(EndianBitConverter.GetBytes(0x10000u).Concat(body).Concat(EndianBitConverter.GetBytes(crc)).ToArray());
        }

        /// <summary>
        /// Two- and four-byte payloads give the count as big-endian numbers: 0x0103 is 259 and
        /// 0x00010003 is 65539. A three-byte payload and a Nack id are refused, and the out value
        /// is then 0.
        /// </summary>
        [Theory]
        [InlineData("0103", ResponseId.Ack, true, 259)]
        [InlineData("00010003", ResponseId.Ack, true, 65539)]
        [InlineData("000003", ResponseId.Ack, false, 0)]
        [InlineData("03", ResponseId.Nack, false, 0)]
        public void AckCarriesTheCountOfFramesThatFollow(string payload, ResponseId id, bool parsed, int count)
        {
            Assert.Equal(parsed, AckResponse.TryParse(Frame(payload, id), out var value));
            Assert.Equal(count, value);
        }

        /// <summary>
        /// Passing state == null as badCrc makes the null row a CRC failure, so "Invalid response"
        /// comes from the checksum, not from the "0123" payload.
        /// </summary>
        [Theory]
        [InlineData("", ProgramNumberState.CanBusNotConnected, "")]
        [InlineData("FFFFFFFF", ProgramNumberState.Timeout, "")]
        [InlineData("0123", null, "Invalid response")]
        public void ProgramNumberStatesFollowThePayload(string payload, ProgramNumberState? state, string numbers)
        {
            var result = ProgramNumberResponseParser.GetValue(Frame(payload, ResponseId.ProgramNumber, state == null));

            Assert.Equal(state, result.IsSuccess ? result.Value.State : null);
            Assert.Equal(numbers, result.IsSuccess ? string.Join(",", result.Value.Numbers ?? new()) : result.Error);
        }

        [Fact]
        public void IccidParsersReadTheirCodesAndRefuseOthers()
        {
            // A known one-byte code maps to its enum value. An unknown code is reported with its
            // number, a two-byte payload fails the length check, and a flipped CRC fails even with
            // a valid code.
            Assert.Equal(IccidBindStatus.IccidMismatch, IccidBindStatusResponseParser.GetValue(Frame("02")).Value);
            Assert.EndsWith("received 7", IccidBindStatusResponseParser.GetValue(Frame("07")).Error);
            Assert.EndsWith("Expected 1, received 2", IccidBindStatusResponseParser.GetValue(Frame("0100")).Error);
            Assert.EndsWith("Invalid response", IccidBindStatusResponseParser.GetValue(Frame("01", badCrc: true)).Error);
            Assert.Equal(IccidBindReturnCode.Failed, IccidBindResponseParser.GetValue(Frame("01")).Value);
            Assert.EndsWith("received 2", IccidBindResponseParser.GetValue(Frame("02")).Error);
            Assert.EndsWith("received 5", IccidUnlockResponseParser.GetValue(Frame("05")).Error);
        }

        /// <summary>
        /// The second payload byte picks the error, and 04 and 11 both give the generic text.
        /// </summary>
        [Theory]
        [InlineData("0101", "Lock not discovered")]
        [InlineData("0102", "No response from lock")]
        [InlineData("0104", "Unknown error")]
        [InlineData("0111", "Unknown error")]
        [InlineData("01", "Invalid payload length")]
        public void TstLockCodesMapToTheirErrors(string payload, string error)
        {
            var result = TstLockCommandsResponseParser.GetValue(Frame(payload));

            Assert.Equal(error, result.IsFailure ? result.Error : null);
        }

        /// <summary>
        /// Codes 6 and 7 read the same eight bytes as -2 and as 2^64 - 2. Code 24 reports size 0
        /// and returns the bytes as hex. Invariant formatting keeps the decimal point in 1.5.
        /// </summary>
        [Theory]
        [InlineData(1, "FE", "1 SByte -2")]
        [InlineData(2, "FFFE", "2 Int16 -2")]
        [InlineData(4, "FFFFFFFE", "4 Int32 -2")]
        [InlineData(6, "FFFFFFFFFFFFFFFE", "8 Int64 -2")]
        [InlineData(7, "FFFFFFFFFFFFFFFE", "8 UInt64 18446744073709551614")]
        [InlineData(8, "3FC00000", "4 Single 1.5")]
        [InlineData(9, "3FF8000000000000", "8 Double 1.5")]
        [InlineData(17, "0000012C", "4 UInt32 300")]
        [InlineData(24, "0A0B0C", "0 String 0A0B0C")]
        [InlineData(10, "00", "none")]
        public void ConvertersReadEachTypeCode(byte code, string bytes, string expected)
        {
            var converter = ByteToValueConverterFactory.Default.Get(code);

            Assert.Equal(expected, converter.CanConvert ? FormattableString.Invariant($"{converter.Size} {converter.Type.Name} {converter.Convert(Convert.FromHexString(bytes))}") : "none");
        }
    }
}
