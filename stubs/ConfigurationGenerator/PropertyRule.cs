// Stand-in for Configuration.Generator (outside library): the XML model of a rule tying a parameter to others.
using System.Collections.Generic;

namespace Configuration.Generator.Shared.XmlModels
{
    public class PropertyRule
    {
        public int ParameterId { get; set; }

        public string Value { get; set; }

        public List<RuleDependency> Dependencies { get; set; } = new List<RuleDependency>();
    }

    public class RuleDependency
    {
        public int ParameterId { get; set; }

        public string Value { get; set; }
    }
}
