/*
 * One entry of a selectable list: its display text is fixed at construction, while the value, key,
 * collection name and visibility fields are settable.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class SelectableDynamicPropertyBase<T>
    {
        public SelectableDynamicPropertyBase(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public string Key { get; set; }

        public string CollectionName { get; set; }

        public T Value { get; set; }

        public int VisibilityFromId { get; set; }

        public string VisibilityFromValues { get; set; }
    }
}
