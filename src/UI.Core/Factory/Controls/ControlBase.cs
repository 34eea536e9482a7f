/*
 * Base of the generated UI controls. Each subclass names its ControlType, while Disabled, ReadOnly
 * and Visibility are set through SetProperty of the Model base. ValidationRule is a plain
 * auto-property. Visibility starts as Visible, the zero value of the WPF enum.
 */
using System.Windows;
using Configuration.Generator.Conventions;
using WPF.Base;

namespace UI.Core.Factory.Controls
{
    public abstract class ControlBase : Model
    {
        private bool _disabled;
        private bool _readOnly;
        private Visibility _visibility;

        public abstract ControlType ControlType { get; }

        public string ValidationRule { get; set; }

        public bool Disabled
        {
            get => _disabled;
            set => SetProperty(ref _disabled, value);
        }

        public bool ReadOnly
        {
            get => _readOnly;
            set => SetProperty(ref _readOnly, value);
        }

        public Visibility Visibility
        {
            get => _visibility;
            set => SetProperty(ref _visibility, value);
        }
    }
}
