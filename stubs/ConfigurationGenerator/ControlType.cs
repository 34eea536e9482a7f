// Stand-in for Configuration.Generator (outside library): the kinds of configurator controls.
namespace Configuration.Generator.Conventions
{
    public enum ControlType
    {
        Label,
        TableLabel,
        TextBox,
        TextBoxMasked,
        StateSwitch,
        StateSwitchMasked,
        RangeSlider,
        Tab
    }
}
