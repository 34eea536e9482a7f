/*
 * Base for controls that pair a dynamic property with a label control.
 */
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory.Controls
{
    public abstract class LabeledControlBase : ControlBase
    {
        public DynamicPropertyBase Property { get; set; }

        public LabelControl LabelControl { get; set; }
    }
}
