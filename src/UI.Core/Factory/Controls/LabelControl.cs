/*
 * A text-only control built from a UI definition. Create looks up a translation keyed by the
 * parameter id, written in invariant culture, and passes the definition's own label as the default
 * value.
 */
using System.Globalization;
using Configuration.Generator.Conventions;
using Configuration.Generator.Shared.XmlModels;
using Jalterex.Wpf.Localization;

namespace UI.Core.Factory.Controls
{
    public class LabelControl : ControlBase
    {
        public override ControlType ControlType => ControlType.Label;

        public string Text { get; set; }

        public static LabelControl Create(UiControl uiControl)
        {
            return new LabelControl
            {
                Text = LanguageDictionary.Current.Translate(
                    uiControl.ParameterId.ToString(CultureInfo.InvariantCulture),
                    defaultValue: uiControl.Label)
            };
        }
    }
}
