// Stand-in for Configuration.Generator (outside library): the XML model of a range slider and its thumbs.
using System.Collections.Generic;

namespace Configuration.Generator.Shared.XmlModels.RangeSlider
{
    public class RangeSliderModel
    {
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public bool Invert { get; set; }

        public string UnitsId { get; set; }

        public string LostLocalizationId { get; set; }

        public List<RangeSliderThumb> Thumbs { get; set; } = new List<RangeSliderThumb>();
    }

    public class RangeSliderThumb
    {
        public int ParameterId { get; set; }

        public string LocalizationId { get; set; }
    }
}
