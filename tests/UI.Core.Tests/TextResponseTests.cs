/*
 * Feeds ASCII device replies, made of carriage-return-terminated lines, into the static
 * GetResponseValues parsers of several response types. It checks which inputs produce a value and
 * what that value holds. Every input goes through Text, so the parsers always see raw bytes rather
 * than strings. Malformed, truncated or mismatched replies are expected to yield no value rather
 * than throw.
 */
using System.Text;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Communication.Responses;
using Xunit;

namespace UI.Core.Tests
{
    public sealed class TextResponseTests
    {
        /// <summary>
        /// Encoding.ASCII replaces any non-ASCII character with '?', so every test input here is
        /// plain ASCII.
        /// </summary>
        private static Response Text(string text) => new Response(Encoding.ASCII.GetBytes(text));

        /// <summary>
        /// The bool column is false in every row, so each case must give no value: the first lacks
        /// entry 6, the second has a control character as entry 6, and the third has only entry 5.
        /// </summary>
        [Theory]
        [InlineData("cfg_info:3:356307042441013\rcfg_info:5:READY\r", false)]
        [InlineData("cfg_info:5:READY\rcfg_info:6:\u0001\r", false)]
        [InlineData("cfg_info:5:READY\r", false)]
        public void InfoNeedsBothSimStatuses(string text, bool valid)
        {
            Assert.Equal(valid, InfoResponse.GetResponseValues(Text(text)).HasValue);
        }

        [Fact]
        public void InfoWithoutKeywordEntryIsNotKeywordSupported()
        {
            // Value is read directly, so this input must parse, since entries 5 and 6 are both
            // present; with entry 12 at 0, no keyword support, authorization or Bluetooth
            // management feature may be reported.
            var info = InfoResponse.GetResponseValues(Text("cfg_info:5:READY\rcfg_info:6:READY\rcfg_info:12:0\r")).Value;

            Assert.False(info.KeywordSupported || info.Authorized || info.FwHwFeatures.HasFeature(FwHwFeaturesFlag.BTManagementCmds));
        }

        /// <summary>
        /// Every row must be rejected: an end-marker count of 3 against two entries, a non-numeric
        /// count, entries with no start or end markers, and markers with no count.
        /// </summary>
        [Theory]
        [InlineData("<CFG_GETCFG>\r100:0\r101:30\r<CFG_GETCFG_END>:3\r")]
        [InlineData("<CFG_GETCFG>\r100:0\r101:30\r<CFG_GETCFG_END>:x\r")]
        [InlineData("100:0\r101:30\r")]
        [InlineData("<CFG_GETCFG>\r<CFG_GETCFG_END>\r")]
        public void ConfigurationDumpMustMatchItsCount(string text)
        {
            Assert.False(ReadConfigurationResponse.GetResponseValues(Text(text)).HasValue);
        }

        /// <summary>
        /// The expected text joins ResultSuccess, IsSecured, IsAuthorized, IsLocked and RetryLeft
        /// in that order. For example, fields 0,0,1,0,3 map to "False False True False 3", and the
        /// leading log line is skipped. Three fields, no fields or an ERROR line give no value.
        /// </summary>
        [Theory]
        [InlineData("log line\r<SECSTAT>0,0,1,0,3\r", "False False True False 3")]
        [InlineData("<SECSTAT>1,1,0\r", null)]
        [InlineData("<SECSTAT>\r", null)]
        [InlineData("ERROR\r", null)]
        public void KeywordStatusHasFiveFields(string text, string expected)
        {
            var info = KeywordResponse.GetResponseValues(Text(text));

            Assert.Equal(expected, info.HasValue ? $"{info.Value.ResultSuccess} {info.Value.IsSecured} {info.Value.IsAuthorized} {info.Value.IsLocked} {info.Value.RetryLeft}" : null);
        }

        /// <summary>
        /// The second number after the tag selects the message text. A reply with no second number,
        /// a different tag, or ERROR gives no value. No row expects "Success", so the second
        /// assertion only checks that Success with operation code 3 is never reported here.
        /// </summary>
        [Theory]
        [InlineData("<SIMPIN_OP_RESULT>:3,1\r", "Bad arguments")]
        [InlineData("<SIMPIN_OP_RESULT>:3,2\r", "Modem not ready can’t do requested operation")]
        [InlineData("<SIMPIN_OP_RESULT>:3,4\r", "Operation timeout")]
        [InlineData("<SIMPIN_OP_RESULT>:3,5\r", "File System error")]
        [InlineData("<SIMPIN_OP_RESULT>:3,7\r", "Unknown error")]
        [InlineData("<SIMPIN_OP_RESULT>:3\r", null)]
        [InlineData("<SETPARAM_RESULT>:3,0\r", null)]
        [InlineData("ERROR\r", null)]
        public void SimOperationResultCodes(string text, string expected)
        {
            var info = SimOperationResponse.GetResponseValues(Text(text));

            Assert.Equal(expected, info.HasValue ? info.Value.Result : null);
            Assert.Equal(expected == "Success", info.HasValue && info.Value.Success && info.Value.OperationCode == "3");
        }

        /// <summary>
        /// Only first and second fields of 1,1 yield a BluetoothControlInfoDevList, even with many
        /// trailing empty fields, and here it maps the address to itself; every other row gives no
        /// value.
        /// </summary>
        [Theory]
        [InlineData("<BTCMDRES>1,1,1,A1B2C3D4E5F6,,,,,,,,,,,,,,,,,,,\r", "BluetoothControlInfoDevList A1B2C3D4E5F6=A1B2C3D4E5F6")]
        [InlineData("<BTCMDRES>1,0,1,A1B2C3D4E5F6,Sensor-1\r", null)]
        [InlineData("<BTCMDRES>2,0,x\r", null)]
        [InlineData("<BTCMDRES>x,0,1\r", null)]
        [InlineData("<BTCMDRES>0,1\r", null)]
        [InlineData("ERROR\r", null)]
        public void BluetoothControlAnswerKinds(string text, string expected)
        {
            var info = BluetoothControlResponse.GetResponseValues(Text(text));

            // Describes the result by its runtime type name plus either the joined keys and values
            // of a device list or the Success flag; any other result is cast to
            // BluetoothControlInfoDefault.
            var described = info.HasValue ? info.Value.GetType().Name + " " + (info.Value is BluetoothControlInfoDevList list
                ? string.Join(",", list.List.Keys) + "=" + string.Join(",", list.List.Values)
                : ((BluetoothControlInfoDefault)info.Value).Success.ToString()) : null;
            Assert.Equal(expected, described);
        }
    }
}
