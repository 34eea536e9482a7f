/*
 * Exercises the UI control factories against the shared PropertyVault and checks the models behind
 * a few other controls. The vault tests clear it first, build controls from UiControl models and
 * check two things: that each control holds the same property object the vault returns for its id,
 * and that values flow between them. Switch and Slider build the models: a four-item collection
 * with one hidden item, and range sliders. The last tests cover TabControl and TableLabelControl,
 * which derive localization keys from their labels, and PasswordModel, which validates its three
 * fields without the vault.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Configuration.Generator.Enums;
using Configuration.Generator.Shared.XmlModels;
using Configuration.Generator.Shared.XmlModels.RangeSlider;
using UI.Core.Communication.Models;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using Xunit;

namespace UI.Core.Tests
{
    /// <summary>
    /// Every vault test here reads and writes the static PropertyVault.Default. xUnit runs the
    /// classes of one named collection one after another, so vault tests in other classes of this
    /// collection cannot interleave with these.
    /// </summary>
    [Collection("Vault")]
    public sealed class ControlTests
    {
        private static PropertyVault Vault => PropertyVault.Default;

        /// <summary>
        /// Default "1" and four items with values 0 to 3. The last item is Visible = false, which
        /// is why the plain switch tests expect only 0, 1 and 2 as allowed values. The mask is
        /// passed through unchanged for the masked-switch theory.
        /// </summary>
        private static UiControl Switch(int id, string mask = null) => new UiControl
        {
            ParameterId = id, ParameterType = "byte", Default = "1", Label = "Mode",
            CollectionConfiguration = new CollectionConfiguration
            {
                Name = "modes", Mask = mask,
                CollectionItems = { new CollectionItem { Text = "Off", Value = "0" }, new CollectionItem { Text = "On", Value = "1" }, new CollectionItem { Text = "Auto", Value = "2" }, new CollectionItem { Text = "Hidden", Value = "3", Visible = false } }
            }
        };

        /// <summary>
        /// Each thumb id must already have a vault property (see the thumbId failure case). Each
        /// thumb's localization id is "Level" plus its id, which surfaces as the range
        /// descriptions.
        /// </summary>
        private static RangeSliderControl Slider(int min, int max, params int[] thumbs) => RangeSliderControl.Create(new UiControl
        {
            Slider = new RangeSliderModel
            {
                MinValue = min, MaxValue = max, UnitsId = "km", LostLocalizationId = "lost",
                Thumbs = thumbs.Select(id => new RangeSliderThumb { ParameterId = id, LocalizationId = "Level" + id }).ToList()
            }
        });

        [Fact]
        public void TextBoxControlsTakeTheirVaultProperty()
        {
            // Clearing first drops properties left by earlier tests, since the vault is
            // process-wide.
            Vault.Clear();

            var text = TextBoxControl.Create(new UiControl { ParameterId = 2004, ParameterType = "string", Default = "example.net", Label = "Domain", TextWrap = TextWrapping.NoWrap });
            // This overload takes the parameter id and a value apart from the model; with no
            // Default, the value 2 is what the vault holds for 600.
            var io = TextBoxControl.Create(600, new UiControl { ParameterType = "uint16", Label = "Priority" }, 2);
            // Here the model's Default "9" wins over the passed 2, so the test expects 9 for 601.
            var fixedDefault = TextBoxControl.Create(601, new UiControl { ParameterType = "uint16", Default = "9" }, 2);
            var masked = TextBoxMaskedControl.Create(new UiControl { ParameterId = 602, ParameterType = "mac", TextMask = "AA:AA:AA" });
            // Update to 5, then reset: the expected 2 afterwards shows the reset returns to the
            // value given at creation, not to zero.
            Vault.UpdateProperty(600, 5);
            Vault.ResetProperty(600);

            var ids = new[] { 2004, 600, 601, 602 };
            Assert.Equal(new[] { text.Property, io.Property, fixedDefault.Property, masked.Property }, ids.Select(id => Vault.GetProperty(id).Value));
            // uint16 values come back as ushort, and the masked control with no default holds
            // string.Empty.
            Assert.Equal(new object[] { "example.net", (ushort)2, (ushort)9, string.Empty }, ids.Select(id => Vault.GetCurrentValues().Value[id]));
        }

        [Fact]
        public void StateSwitchControlsOfferTheirVisibleChoices()
        {
            Vault.Clear();

            var table = StateSwitchControl.Create(Switch(700), true);
            var io = StateSwitchControl.CreateIo(Switch(701));
            // The id 702 passed here replaces the model's ParameterId 0; the same holds for 703
            // below.
            var ioAt = StateSwitchControl.CreateIo(702, Switch(0), 2);
            var geo = StateSwitchControl.CreateGeoFencing(703, Switch(0), 0);

            var controls = new[] { table, io, ioAt, geo };
            Assert.Equal(controls.Select(x => x.Property), new[] { 700, 701, 702, 703 }.Select(id => Vault.GetProperty(id).Value));
            // The hidden item (value 3) is left out of every control's allowed values.
            Assert.All(controls, x => Assert.Equal(new byte[] { 0, 1, 2 }, x.AllowedValues));
            // All four start at the model default "1" read as a byte, including the two created
            // with an extra int argument.
            Assert.Equal(new object[] { (byte)1, (byte)1, (byte)1, (byte)1 }, controls.Select(x => x.Property.GetValue()));
        }

        [Fact]
        public void StateSwitchResetsAValueOutsideItsChoicesUnlessCollapsed()
        {
            Vault.Clear();
            var control = StateSwitchControl.Create(Switch(710));

            Vault.UpdateProperty(710, 2);
            Assert.Equal((byte)2, control.Property.GetValue());
            // 3 belongs to the hidden item, so while visible the control puts the property back to
            // its default 1.
            Vault.UpdateProperty(710, 3);
            Assert.Equal((byte)1, control.Property.GetValue());
            // Once the control is collapsed this check no longer applies, and 3 stays.
            control.Visibility = Visibility.Collapsed;
            Vault.UpdateProperty(710, 3);
            Assert.Equal((byte)3, control.Property.GetValue());
        }

        /// <summary>
        /// The mask is read as hex and each set bit i allows value i. "0102" is 0x0102, bits 1 and
        /// 8, so {1, 8}; "5" is binary 101, so {0, 2}; "00" allows nothing. "0F" allows 3 even
        /// though that item is hidden.
        /// </summary>
        [Theory]
        [InlineData("0F", new byte[] { 0, 1, 2, 3 })]
        [InlineData("0102", new byte[] { 1, 8 })]
        [InlineData("5", new byte[] { 0, 2 })]
        [InlineData("10F", new byte[] { 0, 1, 2, 3, 8 })]
        [InlineData("00", new byte[0])]
        public void StateSwitchMaskedAllowsTheValuesOfItsMask(string mask, byte[] allowed)
        {
            Vault.Clear();

            var control = StateSwitchMaskedControl.Create(Switch(720, mask), true);

            Assert.Same(Vault.GetProperty(720).Value, control.Property);
            // Sorted before comparing, so only the set of values is checked.
            Assert.Equal(allowed, control.AllowedValues.OrderBy(x => x));
            // The displayed collection still drops the hidden item, whatever the mask allows.
            Assert.Equal(new[] { "Off", "On", "Auto" }, control.Collection.Select(x => x.Text));
        }

        [Fact]
        public void RangeSliderThumbsAndVaultFollowEachOther()
        {
            Vault.Clear();
            // The slider looks up each thumb's property when it is created, so ids 730 to 732 are
            // generated as int32 first.
            foreach (var id in new[] { 730, 731, 732 })
            {
                Vault.GenerateProperty(new UiControl { ParameterId = id, ParameterType = "int32" });
            }

            var slider = Slider(-100, 100, 730, 731, 732);
            // Writing the second thumb pushes 40 into property 731, and the later vault update to
            // 732 shows up in the third range, so the binding runs both ways.
            slider.SecondThumbValue = 40;
            Vault.UpdateProperty(732, "70");

            // Three thumbs give four ranges; the first and last have no thumb value, hence the
            // nulls in the value row.
            Assert.Equal(new[] { "<1", "1-2", "2-3", ">3" }, slider.RangeProperties.Select(x => x.Caption));
            Assert.Equal(new[] { "Level730", "Level731", "Level732", "Lost" }, slider.RangeProperties.Select(x => x.Description));
            Assert.Equal(new[] { null, "40", "70", null }, slider.RangeProperties.Select(x => x.Value));
            Assert.Equal(40, Vault.GetCurrentValues().Value[731]);
        }

        [Theory]
        [InlineData(50, 50, 1, "MaxValue value should be greater then MinValue")]
        [InlineData(0, 100, 0, "Not allowed count of slider thumbs added!")]
        [InlineData(0, 100, 6, "Not allowed count of slider thumbs added!")]
        [InlineData(0, 100, 2, "Specified argument was out of the range of valid values. (Parameter 'thumbId')")]
        public void RangeSliderRefusesBadLimitsThumbCountsAndUnknownThumbs(int min, int max, int thumbs, string error)
        {
            Vault.Clear();
            Vault.GenerateProperty(new UiControl { ParameterId = 740, ParameterType = "int32" });

            // Enumerable.Range(740, thumbs) gives thumbs 740, 741 and so on; with two thumbs, 741
            // has no vault property and is refused by its thumbId.
            var thrown = Assert.Throws<ArgumentOutOfRangeException>(() => Slider(min, max, Enumerable.Range(740, thumbs).ToArray()));

            // Only the start is compared, so text the exception appends after it does not matter.
            Assert.StartsWith(error, thrown.Message);
        }

        [Fact]
        public void TabControlOpensTheUrlAndNamesItsTabs()
        {
            // A shell script that creates a marker file in its own folder. Handing its file URI to
            // NavigateToUrl and then seeing the marker appear shows the command launched what it
            // was given. This needs a Unix system for /bin/sh and SetUnixFileMode.
            var directory = Directory.CreateTempSubdirectory("tab").FullName;
            var opener = Path.Combine(directory, "open.sh");
            File.WriteAllText(opener, $"#!/bin/sh\ntouch '{directory}/opened'\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var tabs = new TabControl("https://wiki.example/tracker") { TabItems = new ObservableCollection<TabItem> { new TabItem { Header = "GPRS/Server Settings" } } };

            tabs.NavigateToUrl.Execute(new Uri(opener).AbsoluteUri);

            // Polls for up to 5000 ms, because the marker is written by a separate process.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(directory, "opened")), 5000));
            // Besides the tab set here, the collection ends with an extra item whose header is
            // empty.
            Assert.Equal(new[] { "GPRS/Server Settings", string.Empty }, tabs.TabItems.Select(x => x.Header));
            // The key is "group." plus the header lowercased, with '/' and spaces turned into '_':
            // "GPRS/Server Settings" becomes "gprs_server_settings".
            Assert.Equal("group.gprs_server_settings", tabs.TabItems[0].LocalizationKey);
            Directory.Delete(directory, true);
        }

        [Fact]
        public void TableLabelControlShowsItsLocalizedLabel()
        {
            var label = new TableLabelControl(new UiControl { Label = "Data Acquisition/Home" });

            // Same rule with a "tableLabel." prefix: "Data Acquisition/Home" becomes
            // "data_acquisition_home".
            Assert.Equal(("Data Acquisition/Home", "tableLabel.data_acquisition_home"), (label.Label, label.LocalizationKey));
        }

        [Fact]
        public void PasswordModelAcceptsMatchingPasswordsAndResets()
        {
            var model = new PasswordModel { CurrentPassword = "old123", NewPassword = "new123", NewPasswordRepeat = "new123" };
            var changed = new List<string>();
            // Attached after the initializer, so only events raised from here on are recorded.
            model.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            Assert.Equal(new string[] { null, null, null }, new[] { "CurrentPassword", "NewPassword", "NewPasswordRepeat" }.Select(x => model[x]));
            // Reading the three column errors raises exactly one change, for NewPassword.
            Assert.Equal(new[] { "NewPassword" }, changed);
            Assert.True(model.IsValid().IsSuccess);
            // Reset empties all three fields, so validation now stops at the first one,
            // CurrentPassword.
            model.Reset();
            Assert.Equal("CurrentPassword is empty", model.IsValid().Error);
            Assert.Equal(string.Empty, model.NewPasswordRepeat);
        }

        /// <summary>
        /// Each row reads the error for one column. The cases are a character that is not a letter
        /// or digit, five characters (six-character passwords pass elsewhere), a missing or
        /// differing repeat, and a repeat without a new password.
        /// </summary>
        [Theory]
        [InlineData("abc!23", "", "", "CurrentPassword", "Password can be letters and digits only")]
        [InlineData("abc12", "", "", "CurrentPassword", "Password too short")]
        [InlineData("", "new123", "", "NewPassword", "Enter repeat password")]
        [InlineData("", "new123", "new124", "NewPassword", "Passwords does not match")]
        [InlineData("", "", "new123", "NewPasswordRepeat", "Please enter new password")]
        [InlineData("", "new124", "new123", "NewPasswordRepeat", "Passwords does not match")]
        [InlineData("", "new12", "new12", "NewPasswordRepeat", "Password too short")]
        public void PasswordModelNamesEachMistake(string current, string newPassword, string repeat, string column, string error)
        {
            var model = new PasswordModel { CurrentPassword = current, NewPassword = newPassword, NewPasswordRepeat = repeat };

            Assert.Equal(error, model[column]);
            // Error reports the same message as the column just read.
            Assert.Equal(error, model.Error);
        }

        [Theory]
        [InlineData("old123", "", "new123", "NewPassword is empty")]
        [InlineData("old123", "new123", "", "NewPasswordRepeat is empty")]
        public void PasswordModelIsNotValidWithAnEmptyField(string current, string newPassword, string repeat, string error)
        {
            Assert.Equal(error, new PasswordModel { CurrentPassword = current, NewPassword = newPassword, NewPasswordRepeat = repeat }.IsValid().Error);
        }
    }
}
