/*
 * Base for labeled controls that offer a choice from a list of selectable items, with a separate
 * list of allowed values. The callback passed on assigning Collection adds each item's value to
 * AllowedValues, skipping duplicates. Values already allowed stay even if the new collection lacks
 * them. Items added to the collection later are not added this way.
 */
using System.Collections.ObjectModel;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory.Controls
{
    public abstract class CollectionControlBase<T> : LabeledControlBase
    {
        private ObservableCollection<SelectableDynamicPropertyBase<T>> _collection = new ObservableCollection<SelectableDynamicPropertyBase<T>>();

        public ObservableCollection<SelectableDynamicPropertyBase<T>> Collection
        {
            get => _collection;
            set => SetProperty(ref _collection, value, () =>
            {
                foreach (var item in value)
                {
                    AddAllowedValue(item.Value);
                }
            });
        }

        public ObservableCollection<T> AllowedValues { get; } = new ObservableCollection<T>();

        public void AddAllowedValue(T value)
        {
            // Contains uses default equality of T, so equal values are stored once.
            if (!AllowedValues.Contains(value))
            {
                AllowedValues.Add(value);
            }
        }

        public void RemoveAllowedValue(T value)
        {
            AllowedValues.Remove(value);
        }
    }
}
