// Stand-in for WPF.Base (outside library): the base of view-models.
namespace WPF.Base
{
    public abstract class ViewModel : Model
    {
    }
}
