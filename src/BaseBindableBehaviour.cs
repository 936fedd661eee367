/*
 * Tracks every event handler and field-change handler that a component registers on the shared
 * model, keyed by name, so they can all be removed together. Subclasses call BindEvent or
 * BindChangeField. Each records the handler and then registers it on Model. When the object is
 * destroyed, Unbind walks both records, removes each handler through the model's event manager and
 * empties the records. Model defaults to the data held by Main.Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
    public class BaseBindableBehaviour : MonoBehaviour
    {
        public virtual ZData Model
        {
            get
            {
                return Main.Instance.Data;
            }
        }

        public virtual void Unbind(ZData model)
        {
            foreach (var i in bindingsChange)
            {
                model.EventManager.RemoveEvent(i.Value);
            }

            foreach (var i in bindingsEvent)
            {
                model.EventManager.RemoveEvent(i.Value);
            }
            bindingsEvent.Clear();
            bindingsChange.Clear();
        }

        private Dictionary<string, DZEvent> bindingsChange = new Dictionary<string, DZEvent>();
        private Dictionary<string, DZEvent> bindingsEvent = new Dictionary<string, DZEvent>();

        protected virtual void OnDestroy()
        {
            Unbind(Model);
        }

        /// <summary>
        /// The ActionEvent overloads wrap a parameterless callback in a DZEvent that ignores its
        /// argument, so both overloads share the same record and removal path.
        /// </summary>
        protected virtual void BindEvent(string key, ActionEvent action)
        {
            DZEvent dzEvent = (a) => action();
            BindEvent(key, dzEvent);
        }

        protected virtual void BindEvent(string key, DZEvent dzEvent)
        {
            // Dictionary.Add throws on a repeated key before the model registration runs, so each
            // key can be bound only once per component until Unbind clears the records.
            bindingsEvent.Add(key, dzEvent);
            Model.EventManager.AddEvent(key, dzEvent);
        }

        protected virtual void BindChangeField(string key, ActionEvent action)
        {
            DZEvent dzEvent = (a) => action();
            BindChangeField(key, dzEvent);
        }

        protected virtual void BindChangeField(string key, DZEvent dzEvent)
        {
            bindingsChange.Add(key, dzEvent);
            Model.AddChangeFieldEvent(key, dzEvent);
        }
    }
}
