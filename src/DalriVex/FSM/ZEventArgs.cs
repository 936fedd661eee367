/*
 * Carries an event's name, sender and argument array through EventManager and the states. Every
 * constructor starts Immediately as false and leaves Manager unset.
 */
namespace DalriVex.FSM
{
    public class ZEventArgs
    {
        public ZEventArgs() : this(string.Empty)
        {
        }

        /// <summary>
        /// Passing no further arguments to the params overload leaves Sender null and Args as an
        /// empty array.
        /// </summary>
        public ZEventArgs(string eventName) : this(eventName, null)
        {
        }

        public ZEventArgs(string eventName, object sender, params object[] args)
        {
            EventName = eventName;
            Sender = sender;
            Args = args;
            Immediately = false;
        }

        public string EventName { get; set; }
        public object Sender { get; set; }
        public object[] Args { get; set; }
        public bool Immediately { get; set; }
        public EventManager Manager { get; set; }

        public override string ToString()
        {
            return string.Format("[ZEventArgs: EventName={0}, Sender={1}, Args={2}]", EventName, Sender, Args);
        }
    }
}
