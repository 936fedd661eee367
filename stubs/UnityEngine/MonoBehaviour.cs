// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke on top of the engine's life cycle.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        /// <summary>
        /// Only the IEnumerator form is here. Unity also starts a coroutine by method name, with or
        /// without an argument.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step(Coroutine.Phase.Now);
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
                c.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new InvokeEntry { method = methodName, due = Time.time + time });
        }

        public void CancelInvoke()
        {
            invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            invokes.RemoveAll(i => i.method == methodName);
        }

        internal void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (destroyed || !invokes.Contains(e) || e.due > Time.time)
                    continue;
                invokes.Remove(e);
                EngineLoop.Call(this, e.method, null, false);
            }
        }

        internal class InvokeEntry
        {
            public string method;
            public float due;
        }
    }
}
