/*
 * Builds a slider with one to five thumbs from a RangeSliderModel, and binds each thumb to a
 * parameter in PropertyVault.Default by its ParameterId. The constructor first reads limits, ids
 * and disabled flags from the model. It then registers a vault dependency and appends a caption
 * row to RangeProperties for every enabled thumb, closes the list with a "Lost" row and finally
 * checks the thumb ordering. Thumb values flow both ways: the public setters push a new value into
 * the vault and into the thumb's row, while vault dependencies write the backing field, raise
 * change notification and update the same row. Rows are indexed by thumb number, so row i belongs
 * to thumb i and the closing row follows the highest enabled thumb.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Configuration.Generator.Conventions;
using Configuration.Generator.Shared.XmlModels;
using Configuration.Generator.Shared.XmlModels.RangeSlider;
using Jalterex.Wpf.Localization;
using UI.Core.Factory.Controls.RangeSlider;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Types;
using Type = System.Type;

#pragma warning disable SA1313

namespace UI.Core.Factory.Controls
{
    public class RangeSliderControl : ControlBase
    {
        /// <summary>
        /// These backing fields are written by the public setters and, for vault changes, directly
        /// by ChangeThumbValueByThumbNumber.
        /// </summary>
        private int _firstThumbValue;
        private int _secondThumbValue;
        private int _thirdThumbValue;
        private int _fourthThumbValue;
        private int _fifthThumbValue;
        /// <summary>
        /// Holds one row per enabled thumb in thumb order, followed by a single closing row; the
        /// setters and vault dependencies address rows by thumb index.
        /// </summary>
        private ObservableCollection<RangeSliderProperties> _rangeProperties;

        /// <summary>
        /// Kept so the constructor helpers can read the thumb and "Lost" localization ids from the
        /// model.
        /// </summary>
        private readonly RangeSliderModel _rangeSlider;

        public int FirstThumbValue
        {
            get => _firstThumbValue;
            set
            {
                // Local notification comes first, then the vault parameter under FirstThumbId is
                // updated, then the display row.
                SetProperty(ref _firstThumbValue, value);

                PropertyVault.Default.UpdateProperty(FirstThumbId, value);

                // The first thumb has no disabled flag, so row 0 always belongs to it and needs no
                // guard.
                RangeProperties[0].Value = value.ToString();
            }
        }

        public int SecondThumbValue
        {
            get => _secondThumbValue;
            set
            {
                SetProperty(ref _secondThumbValue, value);

                PropertyVault.Default.UpdateProperty(SecondThumbId, value);

                // The write is skipped when this thumb is disabled, because row 1 is then the
                // closing "Lost" row and would be overwritten.
                if (!SecondDisabled)
                {
                    RangeProperties[1].Value = value.ToString();
                }
            }
        }

        public int ThirdThumbValue
        {
            get => _thirdThumbValue;
            set
            {
                SetProperty(ref _thirdThumbValue, value);

                PropertyVault.Default.UpdateProperty(ThirdThumbId, value);

                // This uses the same guard as the second thumb: with this thumb disabled, row 2 is
                // either the closing row or past the end of the list.
                if (!ThirdDisabled)
                {
                    RangeProperties[2].Value = value.ToString();
                }
            }
        }

        public int FourthThumbValue
        {
            get => _fourthThumbValue;
            set
            {
                SetProperty(ref _fourthThumbValue, value);

                PropertyVault.Default.UpdateProperty(FourthThumbId, value);

                if (!FourthDisabled)
                {
                    RangeProperties[3].Value = value.ToString();
                }
            }
        }

        public int FifthThumbValue
        {
            get => _fifthThumbValue;
            set
            {
                SetProperty(ref _fifthThumbValue, value);

                PropertyVault.Default.UpdateProperty(FifthThumbId, value);

                if (!FifthDisabled)
                {
                    RangeProperties[4].Value = value.ToString();
                }
            }
        }

        /// <summary>
        /// Copied from the model in SetSliderInitialProperties, which requires MinValue to be
        /// strictly less than MaxValue.
        /// </summary>
        public int MaxValue { get; set; }

        public int MinValue { get; set; }

        /// <summary>
        /// These are vault parameter ids taken from the model's thumbs; ids of disabled thumbs are
        /// left at 0.
        /// </summary>
        public int FirstThumbId { get; set; }

        public int SecondThumbId { get; set; }

        public int ThirdThumbId { get; set; }

        public int FourthThumbId { get; set; }

        public int FifthThumbId { get; set; }

        /// <summary>
        /// SetSliderInitialProperties sets these flags so that the disabled thumbs are always the
        /// highest-numbered ones; with three thumbs, only Fourth and Fifth are true.
        /// </summary>
        public bool SecondDisabled { get; set; }

        public bool ThirdDisabled { get; set; }

        public bool FourthDisabled { get; set; }

        public bool FifthDisabled { get; set; }

        public bool Invert { get; set; }

        public string Units { get; set; }

        public override ControlType ControlType => ControlType.RangeSlider;

        public ObservableCollection<RangeSliderProperties> RangeProperties
        {
            get => _rangeProperties;
            set => SetProperty(ref _rangeProperties, value);
        }

        /// <summary>
        /// Uses the slider model stored on the UI control description.
        /// </summary>
        public static RangeSliderControl Create(UiControl uiControl)
        {
            return new RangeSliderControl(uiControl.Slider);
        }

        public static RangeSliderControl Create(RangeSliderModel rangeSlider)
        {
            return new RangeSliderControl(rangeSlider);
        }

        public RangeSliderControl(RangeSliderModel rangeSlider)
        {
            _rangeSlider = rangeSlider;

            // This must run first: it sets the thumb ids and disabled flags that the following
            // calls read, and it throws on bad limits or thumb counts.
            SetSliderInitialProperties(rangeSlider);

            // Created before any thumb is wired, because UpdateSliderThumbDependency appends rows
            // to it.
            RangeProperties = new ObservableCollection<RangeSliderProperties>();

            // Captions name the interval each row describes; with three thumbs the rows read "<1",
            // "1-2", "2-3", and then ">3" from AddLastLocalizationRow.
            UpdateSliderThumbDependency(0, FirstThumbId, nameof(FirstThumbValue), "<1");

            if (!SecondDisabled)
            {
                UpdateSliderThumbDependency(1, SecondThumbId, nameof(SecondThumbValue), "1-2");
            }

            if (!ThirdDisabled)
            {
                UpdateSliderThumbDependency(2, ThirdThumbId, nameof(ThirdThumbValue), "2-3");
            }

            if (!FourthDisabled)
            {
                UpdateSliderThumbDependency(3, FourthThumbId, nameof(FourthThumbValue), "3-4");
            }

            if (!FifthDisabled)
            {
                UpdateSliderThumbDependency(4, FifthThumbId, nameof(FifthThumbValue), "4-5");
            }

            // Appended after the thumb rows, so it lands at an index equal to the number of
            // enabled thumbs.
            AddLastLocalizationRow();

            CheckThumbsValueValidity();
        }

        /// <summary>
        /// Compares absolute values of neighbouring thumbs, from first to fifth, and throws at the
        /// first pair where the lower thumb exceeds the next one. The exception's parameter name is
        /// the lower thumb's id as text; for example, values 5 and 3 on the first two thumbs fail
        /// with FirstThumbId as the name.
        /// </summary>
        private void CheckThumbsValueValidity()
        {
            if (Math.Abs(FirstThumbValue) > Math.Abs(SecondThumbValue))
            {
                throw new ArgumentOutOfRangeException(
                    FirstThumbId.ToString(),
                    "First Thumb value shouldn't be greater than second");
            }

            if (Math.Abs(SecondThumbValue) > Math.Abs(ThirdThumbValue))
            {
                throw new ArgumentOutOfRangeException(
                    SecondThumbId.ToString(),
                    "Second Thumb value shouldn't be greater than third");
            }

            if (Math.Abs(ThirdThumbValue) > Math.Abs(FourthThumbValue))
            {
                throw new ArgumentOutOfRangeException(
                    ThirdThumbId.ToString(),
                    "Third Thumb value shouldn't be greater than fourth");
            }

            if (Math.Abs(FourthThumbValue) > Math.Abs(FifthThumbValue))
            {
                throw new ArgumentOutOfRangeException(
                    FourthThumbId.ToString(),
                    "Fourth Thumb value shouldn't be greater than fifth");
            }
        }

        /// <summary>
        /// Appends one row with a fixed caption and a description looked up in
        /// LanguageDictionary.Current under uid, with defaultValue passed as the default text.
        /// </summary>
        private void AddCaption(string caption, string uid, string defaultValue)
        {
            RangeProperties.Add(new RangeSliderProperties
            {
                Caption = caption,
                Description = LanguageDictionary.Current.Translate(uid, defaultValue: defaultValue)
            });
        }

        /// <summary>
        /// Picks the caption from the first disabled thumb: if thumb n+1 is disabled, the slider
        /// has n thumbs and the row reads "&gt;n", or "&gt;5" when all five are enabled. Every
        /// branch uses the model's LostLocalizationId, with "Lost" as the default text.
        /// </summary>
        private void AddLastLocalizationRow()
        {
            if (SecondDisabled is true)
            {
                AddCaption(">1", $"RangeSlider.{_rangeSlider.LostLocalizationId}", "Lost");
            }
            else if (ThirdDisabled is true)
            {
                AddCaption(">2", $"RangeSlider.{_rangeSlider.LostLocalizationId}", "Lost");
            }
            else if (FourthDisabled is true)
            {
                AddCaption(">3", $"RangeSlider.{_rangeSlider.LostLocalizationId}", "Lost");
            }
            else if (FifthDisabled is true)
            {
                AddCaption(">4", $"RangeSlider.{_rangeSlider.LostLocalizationId}", "Lost");
            }
            else
            {
                AddCaption(">5", $"RangeSlider.{_rangeSlider.LostLocalizationId}", "Lost");
            }
        }

        /// <summary>
        /// Wires one thumb to its vault parameter and adds its caption row; thumbNumber is both the
        /// index into the model's Thumbs and the row index in RangeProperties.
        /// </summary>
        private void UpdateSliderThumbDependency(
            int thumbNumber,
            int thumbId,
            string propertyName,
            string caption)
        {
            // Throws with "thumbId" as the parameter name when the vault has no parameter for this
            // id.
            var currentThumbProperty = PropertyVault.Default.GetProperty(thumbId);
            if (currentThumbProperty.IsFailure)
            {
                throw new ArgumentOutOfRangeException(nameof(thumbId));
            }

            // The registered callback takes the vault value, stores it, notifies listeners and
            // rewrites row thumbNumber.
            currentThumbProperty.Value.AddDependency(x =>
            {
                // The backing field is written directly instead of through the public setter, so
                // UpdateProperty is not called again from here; the value is cast to int.
                ChangeThumbValueByThumbNumber(thumbNumber, (int)x);

                // Raised by hand because the field was set without SetProperty.
                OnPropertyChanged(propertyName);

                // The row index equals thumbNumber because rows were added in thumb order before
                // the closing row.
                RangeProperties[thumbNumber].Value = x.ToString();
            });

            // The description key is "RangeSlider." plus the thumb's LocalizationId, with the bare
            // id as the default text.
            AddCaption(caption, $"RangeSlider.{_rangeSlider.Thumbs[thumbNumber].LocalizationId}", _rangeSlider.Thumbs[thumbNumber].LocalizationId);
        }

        /// <summary>
        /// Maps a zero-based thumb index to its backing field; indexes outside 0 to 4 are ignored.
        /// </summary>
        private void ChangeThumbValueByThumbNumber(int thumbNumber, int value)
        {
            switch (thumbNumber)
            {
                case 0:
                    _firstThumbValue = value;
                    break;
                case 1:
                    _secondThumbValue = value;
                    break;
                case 2:
                    _thirdThumbValue = value;
                    break;
                case 3:
                    _fourthThumbValue = value;
                    break;
                case 4:
                    _fifthThumbValue = value;
                    break;
            }
        }

        private void SetSliderInitialProperties(RangeSliderModel rangeSlider)
        {
            MaxValue = rangeSlider.MaxValue;
            MinValue = rangeSlider.MinValue;

            // Equal limits also fail, for example MinValue 10 and MaxValue 10; the exception's
            // parameter name is MinValue as text.
            if (MinValue >= MaxValue)
            {
                throw new ArgumentOutOfRangeException(
                    MinValue.ToString(),
                    "MaxValue value should be greater then MinValue");
            }

            // The thumb count decides how many ids are read and marks every higher thumb disabled;
            // any count other than 1 to 5, including an empty list, throws.
            switch (rangeSlider.Thumbs.Count)
            {
                case 1:
                    FirstThumbId = rangeSlider.Thumbs[0].ParameterId;
                    SecondDisabled = true;
                    ThirdDisabled = true;
                    FourthDisabled = true;
                    FifthDisabled = true;
                    break;
                case 2:
                    FirstThumbId = rangeSlider.Thumbs[0].ParameterId;
                    SecondThumbId = rangeSlider.Thumbs[1].ParameterId;
                    ThirdDisabled = true;
                    FourthDisabled = true;
                    FifthDisabled = true;
                    break;
                case 3:
                    FirstThumbId = rangeSlider.Thumbs[0].ParameterId;
                    SecondThumbId = rangeSlider.Thumbs[1].ParameterId;
                    ThirdThumbId = rangeSlider.Thumbs[2].ParameterId;
                    FourthDisabled = true;
                    FifthDisabled = true;
                    break;
                case 4:
                    FirstThumbId = rangeSlider.Thumbs[0].ParameterId;
                    SecondThumbId = rangeSlider.Thumbs[1].ParameterId;
                    ThirdThumbId = rangeSlider.Thumbs[2].ParameterId;
                    FourthThumbId = rangeSlider.Thumbs[3].ParameterId;
                    FifthDisabled = true;
                    break;
                case 5:
                    FirstThumbId = rangeSlider.Thumbs[0].ParameterId;
                    SecondThumbId = rangeSlider.Thumbs[1].ParameterId;
                    ThirdThumbId = rangeSlider.Thumbs[2].ParameterId;
                    FourthThumbId = rangeSlider.Thumbs[3].ParameterId;
                    FifthThumbId = rangeSlider.Thumbs[4].ParameterId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(
                        rangeSlider.Thumbs.ToString(),
                        "Not allowed count of slider thumbs added!");
            }

            Invert = rangeSlider.Invert;
            // The unit text is looked up under "Units." plus UnitsId, with UnitsId itself as the
            // default.
            Units = LanguageDictionary.Current.Translate("Units." + rangeSlider.UnitsId, defaultValue: rangeSlider.UnitsId);
        }
    }
}
