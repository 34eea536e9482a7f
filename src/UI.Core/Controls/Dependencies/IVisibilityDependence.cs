/*
 * Applies visibility rules from an IVisibilityConfiguration to a menu item, a control or an IO
 * element, with a separate method for each kind of target.
 */
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.Controls;

namespace UI.Core.Controls.Dependencies
{
    public interface IVisibilityDependence
    {
        void OnMenuItem(IVisibilityConfiguration configuration, MenuItem menuItem);

        void OnControl(IVisibilityConfiguration configuration, ControlBase control);

        void OnIoElement(IVisibilityConfiguration configuration, IoTrackItem control);
    }
}
