/*
 * View model for a table label whose text is translated once, in the constructor. The localization
 * keys are built from that translated Label, so a later Label change also changes them.
 */
using Configuration.Generator.Conventions;
using Configuration.Generator.Shared.XmlModels;
using Jalterex.Wpf.Localization;
using UI.Core.Localization;

#pragma warning disable SA1313
#pragma warning disable SA1402

namespace UI.Core.Factory.Controls
{
    public class TableLabelControl : ControlBase, ILocalizable
    {
        private string _label;

        public TableLabelControl(UiControl uiControl)
        {
            // Looks up "label." plus the raw label, and falls back to the raw label itself; for
            // example "Max Speed" is looked up as "label.Max Speed".
            Label = LanguageDictionary.Current.Translate("label." + uiControl.Label, defaultValue: uiControl.Label);
        }

        public override ControlType ControlType => ControlType.TableLabel;

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public string PropertyId { get; private set; }

        /// <summary>
        /// Lowercases Label and turns slashes and spaces into underscores; for example "Max
        /// Speed/Min" becomes "tableLabel.max_speed_min".
        /// </summary>
        public string LocalizationKey => $"tableLabel.{Label.ToLowerInvariant().Replace("/", "_").Replace(" ", "_")}";

        public string TooltipLocalizationKey => $"{LocalizationKey}.tooltip";

        public string UnlocalizedValue => Label;

        public object[] Params { get; private set; }

        public string ParameterGroupName { get; set; }
    }
}
