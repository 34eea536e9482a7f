// Stand-in for FMB.Portation (outside library): a configuration as saved to or loaded from a file.
using System.Collections.Generic;

namespace FMB.Portation
{
    public class ConfigurationPortation
    {
        public string Version { get; set; }

        public string HwVersion { get; set; }

        public string Title { get; set; }

        public string FmType { get; set; }

        public string SpecId { get; set; }

        public List<ConfigurationPortationItem> ConfigurationPortationItems { get; set; } = new List<ConfigurationPortationItem>();
    }

    public class ConfigurationPortationItem
    {
        public int Id { get; set; }

        public string Value { get; set; }
    }
}
