// Listener of an EventManager event.
namespace DalriVex
{
    public delegate void DZEvent(DalriVex.FSM.ZEventArgs args);
}
