// Parameterless listener that BaseBindableBehaviour wraps into a DZEvent.
namespace DalriVex
{
    public delegate void ActionEvent();
}
