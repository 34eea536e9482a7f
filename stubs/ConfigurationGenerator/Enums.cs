// Stand-in for Configuration.Generator (outside library): layout enums of the XML models.
namespace Configuration.Generator.Enums
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public enum TextWrapping
    {
        NoWrap,
        Wrap
    }
}
