/*
 * Describes one tab: a header, its child controls and their orientation, plus localization keys
 * derived from the header.
 */
using System.Collections.ObjectModel;
using Configuration.Generator.Enums;
using UI.Core.Localization;

#pragma warning disable SA1313

namespace UI.Core.Factory.Controls
{
    public sealed class TabItem : ILocalizable
    {
        public string Header { get; set; }

        public ObservableCollection<ControlBase> Content { get; set; }

        public Orientation Orientation { get; set; }

        public string PropertyId { get; private set; }

        /// <summary>
        /// Lowercases the header and turns "/" and spaces into "_", so "IO Settings/Main" gives
        /// "group.io_settings_main".
        /// </summary>
        public string LocalizationKey => $"group.{Header.ToLowerInvariant().Replace("/", "_").Replace(" ", "_")}";

        public string TooltipLocalizationKey => LocalizationKey + ".tooltip";

        public string UnlocalizedValue => Header;

        public object[] Params { get; private set; }

        public string ParameterGroupName { get; set; }

        public string WikiUrl { get; set; }
    }
}
