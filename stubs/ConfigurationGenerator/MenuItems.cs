// Stand-in for Configuration.Generator (outside library): XML models only named by the visibility interface.
namespace Configuration.Generator.Shared.XmlModels
{
    public class MenuItem
    {
    }

    public class IoTrackItem
    {
    }
}
