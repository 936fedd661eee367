// A state of a StateMachine: Enter/Event return the name of the next state, or null/empty to stay.
namespace DalriVex.FSM
{
    public interface IState
    {
        StateMachine Parent { get; set; }
        string Enter(string prevState, params object[] args);
        string Event(string name, params object[] args);
        string Exit(string nextState, params object[] args);
        void Service();
    }
}
