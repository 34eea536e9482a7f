using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core.Device;
using Xunit;

namespace UI.Core.Tests
{
    [Collection("Device")]
    public sealed class SessionTests
    {
        private readonly DeviceFixture _fixture;

        public SessionTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task DeviceInfoFromPortReadsTheTrackersInfo()
        {
            var executor = new CommandExecutor(new CurrentDevice());

            var info = await executor.OnGetDeviceInfoFromPort(_fixture.Port, ConnectionType.Serial, CancellationToken.None);

            Assert.True(info.IsSuccess, info.IsFailure ? info.Error : null);
            Assert.Equal(_fixture.Device.Imei, info.Value.Imei);
            Assert.Equal(_fixture.Device.BlueNrgVersion, info.Value.BlueFirmwareVersion);
        }
    }
}
