/*
 * Exercises the shared PropertyVault.Default and the configuration-file saving in CommandExecutor.
 * The tests cover typed properties generated from UiControl descriptions, minimums and maximums
 * bound to other parameters, change reporting, rules, portation loading, and a saved file that may
 * carry the device keyword. Every test mutates the one shared vault, so each starts with
 * Vault.Clear, and the class runs in a collection with parallelization disabled. The Configuration
 * and Portation helpers are internal static, so other test classes in the assembly can build the
 * same inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using Configurator.Shared.Functional;
using FMB.Portation;
using UI.Core.Device;
using UI.Core.Factory;
using Xunit;
using XmlConfiguration = Configuration.Generator.Shared.XmlModels.Configuration;

namespace UI.Core.Tests
{
    /// <summary>
    /// With parallelization disabled, this collection's tests don't run alongside other collections
    /// while they share PropertyVault.Default.
    /// </summary>
    [CollectionDefinition("Vault", DisableParallelization = true)]
    public sealed class VaultCollection
    {
    }

    [Collection("Vault")]
    public sealed class VaultTests
    {
        private static PropertyVault Vault => PropertyVault.Default;

        /// <summary>
        /// Builds a minimal typed configuration whose keyword lives in parameter 104 by default,
        /// which is why the saved-file rows below expect "104:" entries.
        /// </summary>
        internal static XmlConfiguration Configuration(int keywordId = 104) => new XmlConfiguration
        {
            FmType = "FMB920", Version = "1.0", HwVersion = "FMB920", Title = "Tracker", SpecId = "1", Keyword = new Keyword { ParameterId = keywordId }
        };

        /// <summary>
        /// Parses text such as "100:3;138:2" into portation items. Each segment splits on its first
        /// colon only, so a value may itself contain colons. Segments whose id part isn't an
        /// integer are skipped.
        /// </summary>
        internal static ConfigurationPortation Portation(string text)
        {
            var portation = new ConfigurationPortation();
            foreach (var field in text.Split(';').Select(x => x.Split(':', 2)).Where(x => int.TryParse(x[0], out _)))
            {
                portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = int.Parse(field[0]), Value = field[1] });
            }

            return portation;
        }

        /// <summary>
        /// Each row pairs a ParameterType name and default text with the value GetValue must
        /// return, showing the CLR type each name maps to: bitmask reads as long, uint64 reaches
        /// ulong.MaxValue, and bool reads back as null.
        /// </summary>
        [Theory]
        [InlineData("object", "x", "x")]
        [InlineData("MAC", "0A0B0C", "0A0B0C")]
        [InlineData("pin", "1234", "1234")]
        [InlineData("string", "apn", "apn")]
        [InlineData("lls", "", "")]
        [InlineData("byte", "7", (byte)7)]
        [InlineData("int16", "-7", (short)-7)]
        [InlineData("uint16", "7025", (ushort)7025)]
        [InlineData("int32", "-70000", -70000)]
        [InlineData("uint32", "70000", 70000u)]
        [InlineData("int64", "-5", -5L)]
        [InlineData("bitmask", "255", 255L)]
        [InlineData("uint64", "18446744073709551615", ulong.MaxValue)]
        [InlineData("float", "1.5", 1.5f)]
        [InlineData("double", "2.25", 2.25)]
        [InlineData("bool", "1", null)]
        public void GeneratePropertyMakesEachParameterType(string type, string text, object value)
        {
            Vault.Clear();

            var property = Vault.GenerateProperty(new UiControl { ParameterId = 500, ParameterType = type, Default = text });

            Assert.Equal(value, property?.GetValue());
            // A second call with the same ParameterId but another type returns the same instance,
            // so the first registration of an id wins.
            Assert.Same(property, Vault.GenerateProperty(new UiControl { ParameterId = 500, ParameterType = "bool" }));
        }

        [Theory]
        [InlineData("byte")]
        [InlineData("int16")]
        [InlineData("uint16")]
        [InlineData("int32")]
        [InlineData("uint32")]
        [InlineData("int64")]
        [InlineData("uint64")]
        [InlineData("float")]
        [InlineData("double")]
        public void MinAndMaxAreBoundByOtherParameters(string type)
        {
            Vault.Clear();
            // Parameters 10 and 13 are generated before their bound sources 11 and 12 exist, so
            // the link must still take effect once those appear.
            var property = Vault.GenerateProperty(new UiControl { ParameterId = 10, ParameterType = type, Min = 5, Max = 100, MinId = 11, MaxId = 12 });
            var sharing = Vault.GenerateProperty(new UiControl { ParameterId = 13, ParameterType = type, Min = 5, Max = 100, MinId = 11, MaxId = 11 });
            Vault.GenerateProperty(new UiControl { ParameterId = 11, ParameterType = type });
            Vault.GenerateProperty(new UiControl { ParameterId = 12, ParameterType = type });
            // Reads MinValue or MaxValue by reflection because the property's type varies with the
            // parameter type; Convert.ToDecimal lets every numeric type compare as decimal.
            decimal Bound(string name, object of = null) => Convert.ToDecimal((of ?? property).GetType().GetProperty(name).GetValue(of ?? property));

            // Setting 11 to 20 and 12 to 50 narrows parameter 10 to 20..50, and parameter 13,
            // bound to 11 on both sides, to 20..20.
            Vault.UpdateProperty(11, 20);
            Vault.UpdateProperty(12, 50);
            Assert.Equal((20m, 50m), (Bound("MinValue"), Bound("MaxValue")));
            Assert.Equal((20m, 20m), (Bound("MinValue", sharing), Bound("MaxValue", sharing)));

            // The values 2 and 200 fall outside the static 5..100 range, so the bounds stay at 5
            // and 100 instead of following them.
            Vault.UpdateProperty(11, 2);
            Vault.UpdateProperty(12, 200);
            Assert.Equal((5m, 100m), (Bound("MinValue"), Bound("MaxValue")));
        }

        [Fact]
        public void ResolveChangesGivesAllBeforeADeviceLoadThenOnlyTheEditsOrderedWith141()
        {
            Vault.Clear();
            foreach (var id in new[] { 2004, 141, 100, 101 })
            {
                Vault.GenerateProperty(new UiControl { ParameterId = id, ParameterType = "uint16" });
            }

            // Before any device values are loaded, every generated property counts as changed, and
            // the keys come back in ascending order, not in creation order.
            Assert.Equal(new[] { 100, 101, 141, 2004 }, Vault.ResolveChanges().Value.Keys);

            // Loading device values through UpdateVault, here the string "7" for 101, empties the
            // change list.
            Vault.UpdateVault(new Dictionary<int, object> { { 101, "7" } });
            Assert.Empty(Vault.ResolveChanges().Value);

            Vault.UpdateProperty(2004, 3);
            Vault.UpdateProperty(100, 1);
            // After the load, only edited parameters are reported, converted to ushort for the
            // uint16 type.
            Assert.Equal(new Dictionary<int, object> { { 100, (ushort)1 }, { 2004, (ushort)3 } }, Vault.ResolveChanges().Value);

            Vault.UpdateProperty(141, 2);
            // Editing 141 as well still yields ascending keys, with 141 between 100 and 2004.
            Assert.Equal(new[] { 100, 141, 2004 }, Vault.ResolveChanges().Value.Keys);
        }

        [Fact]
        public void RulesMakeTheDependentFollowItsTargets()
        {
            Vault.Clear();
            Vault.GenerateProperty(new UiControl { ParameterId = 200, ParameterType = "byte" });
            Vault.GenerateProperty(new UiControl { ParameterId = 201, ParameterType = "byte" });
            Vault.GenerateProperty(new UiControl { ParameterId = 202, ParameterType = "uint16" });

            // AssignRules must accept null without throwing before the real rules are set.
            Vault.AssignRules(null);
            // The first rule sets 202 to 60. Its dependency on the absent parameter 999, and a
            // second rule aimed at the absent 998, must not stop it from firing.
            Vault.AssignRules(new[]
            {
                new PropertyRule { ParameterId = 202, Value = "60", Dependencies = { new RuleDependency { ParameterId = 200, Value = "1" }, new RuleDependency { ParameterId = 201, Value = "2" }, new RuleDependency { ParameterId = 999, Value = "1" } } },
                new PropertyRule { ParameterId = 998, Value = "1", Dependencies = { new RuleDependency { ParameterId = 200, Value = "1" } } },
            });

            // With 200 at 2, parameter 202 keeps its uint16 default of 0. Setting 200 to 1 gives
            // 60 even while 201 is still 0, so one matching dependency is enough here.
            Vault.UpdateProperty(200, 2);
            Assert.Equal((ushort)0, Vault.GetCurrentValues().Value[202]);
            Vault.UpdateProperty(200, 1);
            Assert.Equal((ushort)60, Vault.GetCurrentValues().Value[202]);
            // After 202 is reset by hand, changing the other target, 201, to its rule value 2
            // applies 60 again.
            Vault.UpdateProperty(202, 0);
            Vault.UpdateProperty(201, 2);
            Assert.Equal((ushort)60, Vault.GetCurrentValues().Value[202]);
        }

        [Theory]
        [InlineData("100:3", 8)]
        [InlineData("100:3;138:2", 2)]
        [InlineData("101:7", 1)]
        public void LoadedFileDerivesParameter138FromParameter100(string file, int expected)
        {
            // Parameter 138 starts at 64. A file with 100 = 3 and no 138 is expected to give 8, a
            // file carrying its own 138 keeps that value, and a file without 100 leaves 138 at 1,
            // its default.
            Vault.Clear();
            Vault.GenerateProperty(new UiControl { ParameterId = 100, ParameterType = "byte" });
            Vault.GenerateProperty(new UiControl { ParameterId = 101, ParameterType = "uint16" });
            Vault.GenerateProperty(new UiControl { ParameterId = 138, ParameterType = "byte", Default = "1" });
            Vault.UpdateProperty(138, 64);

            Assert.True(Vault.SetProperties(Portation(file)).IsSuccess);

            Assert.Equal((byte)expected, Vault.GetCurrentValues().Value[138]);
        }

        [Theory]
        [InlineData(true, true, "secret1", "old", "104:secret1")]
        [InlineData(true, true, "secret1", null, "104:secret1")]
        [InlineData(false, true, "secret1", "old", "104:old")]
        [InlineData(true, false, "secret1", "old", "104:old")]
        [InlineData(true, true, null, "old", null)]
        [InlineData(false, true, null, "", null)]
        public async Task ConfigurationFileTakesTheKeywordOfAConnectedDevice(bool connected, bool supported, string keyword, string vaultKeyword, string expected)
        {
            // Rows vary the device's initialized and keyword-support flags, the device keyword,
            // and the vault's 104 value, where null means 104 is never generated. A connected,
            // supporting device with a keyword writes its keyword into 104. If either flag is off,
            // the vault value is written. With no device keyword, 104 is absent.
            Vault.Clear();
            Vault.GenerateProperty(new UiControl { ParameterId = 101, ParameterType = "uint16", Default = "30" });
            if (vaultKeyword != null)
            {
                Vault.GenerateProperty(new UiControl { ParameterId = 104, ParameterType = "string", Default = vaultKeyword });
            }

            var executor = new CommandExecutor(new CurrentDevice { Initialized = connected, KeywordSupported = supported, Keyword = keyword });
            // GetTempFileName creates an empty file, which the save then writes over.
            var file = Path.GetTempFileName();

            var saved = await executor.OnStoreConfigurationToFileAsyncCommand(Result.Ok(Configuration()), file, CancellationToken.None);

            Assert.True(saved.IsSuccess, saved.IsFailure ? saved.Error : null);
            // Keeps only segments starting with a digit, the parameter entries, so any header
            // segments the writer adds are ignored.
            var items = File.ReadAllText(file).Split(';').Where(x => char.IsDigit(x[0]));
            Assert.Equal(new[] { "101:30", expected }.Where(x => x != null), items);
            File.Delete(file);
        }

        [Fact]
        public async Task ConfigurationFileNeedsAConfigurationWithItsType()
        {
            // A failed configuration result passes its error through unchanged, and an empty
            // configuration is refused; no file is written in either case.
            var executor = new CommandExecutor(new CurrentDevice());
            // A fresh GUID path is used because GetTempFileName would create the file and defeat
            // the final File.Exists check.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            var missing = await executor.OnStoreConfigurationToFileAsyncCommand(Result.Fail<XmlConfiguration>("No configuration"), file, CancellationToken.None);
            var untyped = await executor.OnStoreConfigurationToFileAsyncCommand(Result.Ok(new XmlConfiguration()), file, CancellationToken.None);

            Assert.Equal("No configuration", missing.Error);
            Assert.Equal("Can't save configuration", untyped.Error);
            Assert.False(File.Exists(file));
        }
    }
}
