/*
 * Caption, description and value texts of a range slider, each set through SetProperty of the
 * Model base; Value is held as text, not a number.
 */
using WPF.Base;

namespace UI.Core.Factory.Controls.RangeSlider
{
    public class RangeSliderProperties : Model
    {
        private string _caption;
        private string _description;
        private string _value;

        public string Caption
        {
            get => _caption;
            set => SetProperty(ref _caption, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
