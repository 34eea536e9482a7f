/*
 * View model for a tab control that holds the tab list and opens links through a process service.
 * Assigning TabItems may pad the list, and the NavigateToUrl command forwards its string argument
 * to the service's OpenLocation.
 */
using System.Collections.ObjectModel;
using Configuration.Generator.Conventions;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.Dependencies;
using UI.Core.Services;
using WPF.Base;

namespace UI.Core.Factory.Controls
{
    public class TabControl : ControlBase
    {
        private ObservableCollection<TabItem> _tabItems;

        public ObservableCollection<TabItem> TabItems
        {
            get => _tabItems;
            set
            {
                _tabItems = value;

                // When the assigned collection holds exactly one tab, an empty-header tab is
                // appended to that same collection, so a one-item list becomes two items.
                if (_tabItems.Count is 1)
                {
                    _tabItems.Add(new TabItem { Header = string.Empty });
                }
            }
        }

        public TabControl(string wikiUrl)
        {
            WikiUrl = wikiUrl;
            NavigateToUrl = new RelayCommand<string>(OnNavigateToUrl);
        }

        public override ControlType ControlType => ControlType.Tab;

        public RelayCommand<string> NavigateToUrl { get; }

        public string WikiUrl { get; }

        private void OnNavigateToUrl(string url)
        {
            // The service is resolved from ResourceLocator on every call rather than stored when
            // the control is built.
            ResourceLocator.GetInstance<IProcessService>().OpenLocation(url);
        }
    }
}
