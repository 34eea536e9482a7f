/*
 * Tests configuration round trips. Parameters read from the device go into PropertyVault.Default,
 * edits are tracked as changes, a saved file loads back, and features follow the firmware version.
 * The vault is one static instance shared by every test, so each test clears it and generates only
 * the parameters it uses. Each test connects through the shared fixture and disconnects at its
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using Configurator.Shared.Functional;
using UI.Core.Factory;
using Xunit;

namespace UI.Core.Tests
{
    [Collection("Device")]
    public sealed class ConfigurationFileTests
    {
        private readonly DeviceFixture _fixture;

        public ConfigurationFileTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        private static PropertyVault Vault => PropertyVault.Default;

        [Fact]
        public async Task ConfigurationReadFromTheDeviceLandsInTheVaultAndEditsComeOut()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            var read = await executor.OnReadConfigurationAsyncCommand(CancellationToken.None);
            Assert.True(read.IsSuccess, read.IsFailure ? read.Error : null);
            // Device values are kept as strings by id, so the expected value for 101 can be parsed
            // to ushort and 2004 kept as text.
            var device = read.Value.ToDictionary(x => Convert.ToInt32(x.Key), x => x.Value.ToString());
            Vault.Clear();
            Vault.GenerateProperty(new UiControl { ParameterId = 101, ParameterType = "uint16", Default = "5" });
            Vault.GenerateProperty(new UiControl { ParameterId = 2004, ParameterType = "string" });

            // Values loaded from the device become the baseline, so no change is listed right
            // after loading.
            await Vault.UpdatePropertyVaultWithNewValues(read.Value);

            Assert.Equal(new Dictionary<int, object> { { 101, ushort.Parse(device[101]) }, { 2004, device[2004] } }, Vault.GetCurrentValues().Value);
            Assert.Empty(Vault.ResolveChanges().Value);
            // The string "45" is stored as the uint16 value (ushort)45.
            Vault.UpdateProperty(101, "45");
            Assert.Equal(new Dictionary<int, object> { { 101, (ushort)45 } }, Vault.ResolveChanges().Value);
            // Resetting returns 101 to its default 5, which is listed as a change against the
            // device's value. Indexing [101] therefore needs the device's value to differ from 5.
            Vault.ResetProperty(101);
            Assert.Equal((ushort)5, Vault.ResolveChanges().Value[101]);
            Vault.CommitAll();
            Assert.Empty(Vault.ResolveChanges().Value);
            // UpdateVault moves the current value and the baseline together, unlike
            // UpdateProperty, so the new text is current but not a change.
            Vault.UpdateVault(new Dictionary<int, object> { { 2004, "tracker.example" } });
            Assert.Equal("tracker.example", Vault.GetCurrentValues().Value[2004]);
            Assert.Empty(Vault.ResolveChanges().Value);
            await executor.OnDisconnectAsyncCommand(CancellationToken.None);
        }

        [Fact]
        public async Task SavedFileLoadsBackToTheSameValuesWithTheDevicesKeyword()
        {
            var (executor, current) = await _fixture.ConnectAsync();
            // Parameter 104 is never set in the vault, yet the expected values give it the
            // keyword. Saving therefore writes the connected device's keyword as 104.
            current.Keyword = "secret1";
            Vault.Clear();
            Vault.GenerateProperty(new UiControl { ParameterId = 101, ParameterType = "uint16", Default = "30" });
            Vault.GenerateProperty(new UiControl { ParameterId = 104, ParameterType = "string" });
            Vault.GenerateProperty(new UiControl { ParameterId = 105, ParameterType = "double" });
            Vault.GenerateProperty(new UiControl { ParameterId = 2004, ParameterType = "string" });
            Vault.UpdateProperty(101, 45);
            Vault.UpdateProperty(105, 2.5);
            Vault.UpdateProperty(2004, "a:b.example");
            // Taken from the vault itself, so the expected types are whatever the vault stored for
            // 45 and 2.5.
            var expected = Vault.GetCurrentValues().Value;
            expected[104] = "secret1";
            var file = Path.Combine(_fixture.Directory, "configuration.cfg");

            var saved = await executor.OnStoreConfigurationToFileAsyncCommand(Result.Ok(VaultTests.Configuration()), file, CancellationToken.None);
            // 101 and 105 are changed after saving, so equality after loading shows that the
            // file's values replaced them.
            Vault.UpdateProperty(101, 7);
            Vault.UpdateProperty(105, 9.75);
            var loaded = Vault.SetProperties(VaultTests.Portation(File.ReadAllText(file)));

            Assert.True(saved.IsSuccess && loaded.IsSuccess);
            Assert.Equal(expected, Vault.GetCurrentValues().Value);
            await executor.OnDisconnectAsyncCommand(CancellationToken.None);
        }

        /// <summary>
        /// 01.00.19 gives Statuses() false and 01.00.20 gives true, so the switch lies between the
        /// two. Storing the 2004 value just read must succeed either way.
        /// </summary>
        [Theory]
        [InlineData("01.00.19", false)]
        [InlineData("01.00.20", true)]
        public async Task DeviceFeaturesComeFromTheDeviceInfoAndServeStoreConfiguration(string firmware, bool statuses)
        {
            var original = _fixture.Device.FirmwareVersion;
            _fixture.Device.FirmwareVersion = firmware;
            try
            {
                var (executor, current) = await _fixture.ConnectAsync();
                var features = current.DeviceFeatures;
                var read = await executor.OnReadConfigurationAsyncCommand(CancellationToken.None);
                var item = read.Value.First(x => Convert.ToInt32(x.Key) == 2004);

                var stored = await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { { 2004, item.Value } }, CancellationToken.None);

                Assert.Equal(statuses, features.Statuses());
                Assert.True(stored.IsSuccess, stored.IsFailure ? stored.Error : null);
                await executor.OnDisconnectAsyncCommand(CancellationToken.None);
            }
            finally
            {
                // The finally block restores the firmware version even when an assertion fails,
                // because later tests share this Device.
                _fixture.Device.FirmwareVersion = original;
            }
        }
    }
}
