// Stand-in for System.Windows.Visibility (WPF, absent here): the one WPF type the view-models use.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
