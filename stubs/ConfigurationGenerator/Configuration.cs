// Stand-in for Configuration.Generator (outside library): the XML model of a device configuration's header.
namespace Configuration.Generator.Shared.XmlModels
{
    public class Configuration
    {
        public string FmType { get; set; }

        public string Version { get; set; }

        public string HwVersion { get; set; }

        public string Title { get; set; }

        public string SpecId { get; set; }

        public Keyword Keyword { get; set; }
    }

    public class Keyword
    {
        public int ParameterId { get; set; }
    }
}
