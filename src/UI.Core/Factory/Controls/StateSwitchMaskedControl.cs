/*
 * Shows a byte property as selectable buttons whose allowed values come from a mask string.
 * Setting Mask turns every set bit into an allowed value equal to that bit's position, and Create
 * then fills the collection with the visible configured items.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using Configuration.Generator.Conventions;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers;
using UI.Core.Helpers.Types;
using UI.Core.Localization;

#pragma warning disable SA1313
#pragma warning disable SA1201
#pragma warning disable SA1204
#pragma warning disable SA1101
#pragma warning disable SA1401

namespace UI.Core.Factory.Controls
{
    public class StateSwitchMaskedControl : CollectionControlBase<byte>, ILocalizable
    {
        private int _buttonsInRow;
        private string _mask;

        public StateSwitchMaskedControl()
        {
            // Two buttons per row is the default; Create widens this for table controls.
            ButtonsInRow = 2;
        }

        public int ButtonsInRow
        {
            get => _buttonsInRow;
            set => SetProperty(ref _buttonsInRow, value);
        }

        public string Mask
        {
            get => _mask;
            set => SetProperty(
                ref _mask,
                value,
                () =>
                {
                    var mask = _mask;

                    // Build applied values from mask
                    if (mask.Length % 2 > 0)
                    {
                        mask = mask.Insert(0, "0");
                    }

                    // A mask of exactly "00" stops early with nothing added; longer all-zero masks
                    // also add nothing, since no bit is set.
                    if (string.Equals(mask, "00", StringComparison.Ordinal))
                    {
                        return;
                    }

                    var byteMask = Helpers.Converters.StringToByteArray(mask);
                    // On little-endian machines the array is reversed so the last byte comes
                    // first, and BitArray numbers bits from the lowest bit of its first byte. So
                    // if the parsed bytes are 0x01 0x02, the reversed array 0x02 0x01 sets bits 1
                    // and 8, and values 1 and 8 become allowed.
                    if (BitConverter.IsLittleEndian)
                    {
                        byteMask = byteMask.Reverse().ToArray();
                    }

                    int[] bits = new BitArray(byteMask).Cast<bool>().Select(bit => bit ? 1 : 0).ToArray();

                    // value tracks the current bit position, and each set bit adds that position
                    // as an allowed value.
                    byte value = 0;
                    foreach (var bit in bits)
                    {
                        if (bit == 1)
                        {
                            AddAllowedValue(value);
                        }

                        value += 1;
                    }
                });
        }

        public override ControlType ControlType => ControlType.StateSwitchMasked;

        public string PropertyId => Property.Id.ToString(CultureInfo.InvariantCulture);

        public string LocalizationKey => PropertyId;

        public string TooltipLocalizationKey => $"{LocalizationKey}.tooltip";

        public string UnlocalizedValue { get; private set; }

        public object[] Params => null;

        public string ParameterGroupName { get; set; }

        public static StateSwitchMaskedControl Create(UiControl uiControl, bool isTableControl = false)
        {
            // Mask is set in the initializer, so the allowed values exist before the items are
            // added below.
            var stateSwitchMaskedControl = new StateSwitchMaskedControl
            {
                Mask = uiControl.CollectionConfiguration.Mask,
                ValidationRule = uiControl.Validate,
                Disabled = uiControl.Disabled,
                ReadOnly = uiControl.ReadOnly,
                Property = PropertyVault.Default.GenerateProperty(uiControl),
                LabelControl = LabelControl.Create(uiControl),
            };

            // Table rows show every visible item in one row and hide the label.
            if (isTableControl)
            {
                stateSwitchMaskedControl.ButtonsInRow = uiControl.CollectionConfiguration.CollectionItems.Count(x => x.Visible is true);
                stateSwitchMaskedControl.LabelControl.Visibility = Visibility.Collapsed;
            }

            // Only visible items become buttons, keyed by the control's ParameterId, with their
            // values converted to byte.
            foreach (var item in uiControl.CollectionConfiguration.CollectionItems.Where(x => x.Visible is true))
            {
                stateSwitchMaskedControl.Collection.Add(new SelectableDynamicPropertyBase<byte>(item.Text)
                {
                    Key = uiControl.ParameterId.ToString(CultureInfo.InvariantCulture),
                    CollectionName = uiControl.CollectionConfiguration.Name,
                    Value = (byte)TypeConverter.Convert(typeof(byte), item.Value),
                });
            }

            return stateSwitchMaskedControl;
        }
    }
}
