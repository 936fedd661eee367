/*
 * Serializes subclasses by reflection: fields marked SaveValue are written under their own names
 * and read back the same way. A subclass tags its fields and overrides GetObjectData and the
 * SerializationInfo constructor for anything extra, calling base first. A failure on one entry is
 * logged as a warning and the save or load goes on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

using UniLinq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    [Serializable]
    public class BaseSaveObject : ISerializable, IDeserializationCallback
    {
        public BaseSaveObject() { }

        protected BaseSaveObject(SerializationInfo info, StreamingContext context)
        {
            var fields = GetFields();
            foreach (var field in fields)
            {
                try
                {
                    var value = info.GetValue(field.Name, field.FieldType);
                    // A null stored value is skipped, so the field keeps what the initializers
                    // set; a missing or mismatched entry throws, is only logged, and the remaining
                    // fields still load.
                    if (value != null)
                    {
                        field.SetValue(this, value);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(ex);
                }
            }
        }

        protected List<FieldInfo> GetFields()
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            // Picks the runtime type's instance fields, public or not, that carry SaveValue.
            return GetType().GetFields(flags).Where(o => o.GetCustomAttributes(typeof(SaveValue), true).Count() > 0).ToList();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var fields = GetFields();
            foreach (var field in fields)
            {
                try
                {
                    info.AddValue(field.Name, field.GetValue(this));
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(ex);
                }
            }
        }

        public virtual void OnDeserialization(object sender) { }


        protected static T GetValue<T>(string key, SerializationInfo info, T def = default(T))
        {
            try
            {
                // Returns def instead of throwing when the key is absent or holds another type.
                return (T)info.GetValue(key, typeof(T));
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex.Message);
                return def;
            }
        }

    }
}
