/*
 * Describes one ZData key change as a ZEventArgs. Its Sender is the ZData, and its Args hold the
 * key, the new value and the old value in that order; the accessors read those three slots back.
 */
namespace DalriVex.FSM
{
    public class ZDataEventArgs : ZEventArgs
    {
        public ZDataEventArgs(ZData sender, string key, object value, object before, string eventName) : base(eventName, sender, key, value, before)
        {
        }

        /// <summary>
        /// The default event name is "change." plus the key; for example, key gold gives
        /// change.gold.
        /// </summary>
        public ZDataEventArgs(ZData sender, string key, object value, object before) : this(sender, key, value, before, string.Format("change.{0}", key))
        {
        }

        public ZData Data
        {
            get
            {
                return (ZData)Sender;
            }
        }

        public string Key
        {
            get
            {
                return (string)Args[0];
            }
        }

        public object Value
        {
            get
            {
                return Args[1];
            }
        }

        public object Before
        {
            get
            {
                return Args[2];
            }
        }

        /// <summary>
        /// Uses a direct cast. A boxed value only unboxes to its exact type, so reading a boxed int
        /// as long throws InvalidCastException.
        /// </summary>
        public T GetValue<T>()
        {
            return (T)Value;
        }

        public T GetBefore<T>()
        {
            return (T)Before;
        }
    }
}
