// The index of the button pressed in a two-button message box.
namespace DalriVex.FlatArmy
{
    public enum MessageBoxResult
    {
        YES = 0,
        NO = 1
    }
}
