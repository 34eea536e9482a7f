// Stand-in for Configuration.Generator (outside library): the XML model of a control's selectable values.
using System.Collections.Generic;

namespace Configuration.Generator.Shared.XmlModels
{
    public class CollectionConfiguration
    {
        public string Name { get; set; }

        public string Mask { get; set; }

        public List<CollectionItem> CollectionItems { get; set; } = new List<CollectionItem>();
    }

    public class CollectionItem
    {
        public string Text { get; set; }

        public string Value { get; set; }

        public bool Visible { get; set; } = true;

        public int VisibilityDependOnId { get; set; }

        public string VisibilityDependOnValues { get; set; }
    }
}
