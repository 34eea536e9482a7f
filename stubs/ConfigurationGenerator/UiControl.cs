// Stand-in for Configuration.Generator (outside library): the XML model of one configurator control.
using Configuration.Generator.Enums;
using Configuration.Generator.Shared.XmlModels.RangeSlider;

namespace Configuration.Generator.Shared.XmlModels
{
    public class UiControl
    {
        public int ParameterId { get; set; }

        public string ParameterType { get; set; }

        public string Default { get; set; }

        public string Label { get; set; }

        public bool ReadOnly { get; set; }

        public bool Disabled { get; set; }

        public string Validate { get; set; }

        public int TextMinLength { get; set; }

        public int TextMaxLength { get; set; }

        public string TextMask { get; set; }

        public TextWrapping TextWrap { get; set; }

        public decimal Increment { get; set; }

        public decimal Min { get; set; } = decimal.MinValue;

        public decimal Max { get; set; } = decimal.MaxValue;

        public int MinId { get; set; }

        public int MaxId { get; set; }

        public int FontSize { get; set; }

        public string Converter { get; set; }

        public string List { get; set; }

        public RangeSliderModel Slider { get; set; }

        public CollectionConfiguration CollectionConfiguration { get; set; }
    }
}
