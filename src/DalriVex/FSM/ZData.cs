// Keyed model of the game's data; Set raises "change.<key>" through its EventManager when a value changes.
using System;
using System.Collections.Generic;

namespace DalriVex.FSM
{
    public class ZData
    {
        private readonly Dictionary<string, object> data;

        public ZData() : this(new Dictionary<string, object>())
        {
        }

        public ZData(Dictionary<string, object> data)
        {
            // A given dictionary is stored, not copied, so changes made to it outside raise no
            // events.
            this.data = data ?? new Dictionary<string, object>();
            EventManager = new EventManager();
        }

        public EventManager EventManager { get; private set; }

        /// <summary>
        /// A stored null is returned as null; def is used only when the key is missing.
        /// </summary>
        public object Get(string key, object def = null)
        {
            object value;
            return data.TryGetValue(key, out value) ? value : def;
        }

        /// <summary>
        /// Unlike the untyped Get, a stored null also returns def.
        /// </summary>
        public T Get<T>(string key, T def = default(T))
        {
            object value;
            if (!data.TryGetValue(key, out value) || value == null)
                return def;
            if (value is T)
                return (T)value;
            // A Nullable target is unwrapped, so an int? converts as an int.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Enums go through their underlying type: a stored int 2 read as an enum gives the
            // member with value 2, and a stored enum is widened to long first.
            if (type.IsEnum)
                return (T)Enum.ToObject(type, value is Enum ? Convert.ToInt64(value) : Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
            // A stored enum read as int passes through long; values that cannot convert make
            // Convert.ChangeType throw.
            return (T)Convert.ChangeType(value is Enum ? Convert.ToInt64(value) : value, type);
        }

        public bool GetBool(string key, bool def = false)
        {
            return Get(key, def);
        }

        public int GetInt(string key, int def = 0)
        {
            return Get(key, def);
        }

        public float GetFloat(string key, float def = 0f)
        {
            return Get(key, def);
        }

        public string GetString(string key, string def = null)
        {
            // Any stored value is turned into text with ToString, and null gives def.
            var value = Get(key);
            return value == null ? def : value.ToString();
        }

        public void Set(string key, object value)
        {
            // A missing key reads as null, so setting null on a missing key stores it and raises
            // no event.
            var before = Get(key);
            data[key] = value;
            // Simple values raise the event only on a real difference; objects always do, as their content may have changed.
            if (Equals(before, value) && (value == null || value.IsSimpleType() || value is Enum))
                return;
            // Listeners get both the new and the old value.
            EventManager.Invoke(new ZDataEventArgs(this, key, value, before));
        }

        public void AddChangeFieldEvent(string key, DZEvent listener)
        {
            EventManager.AddEvent(string.Format("change.{0}", key), listener);
        }
    }
}
