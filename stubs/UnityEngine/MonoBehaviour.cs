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

        public bool useGUILayout { get; set; }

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

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            object result = EngineLoop.Invoke(this, methodName, value);
            return StartCoroutine((IEnumerator)result);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Root == routine)
                    c.Stop();
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.MethodName == methodName)
                    c.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
                c.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new InvokeEntry { method = methodName, due = Time.time + time, rate = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new InvokeEntry { method = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            invokes.RemoveAll(i => i.method == methodName);
        }

        public bool IsInvoking()
        {
            return invokes.Count > 0;
        }

        public bool IsInvoking(string methodName)
        {
            return invokes.Exists(i => i.method == methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        internal void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (destroyed || !invokes.Contains(e) || e.due > Time.time)
                    continue;
                if (e.rate > 0f)
                    e.due += e.rate;
                else
                    invokes.Remove(e);
                EngineLoop.Call(this, e.method, null, false);
            }
        }

        internal class InvokeEntry
        {
            public string method;
            public float due;
            public float rate;
        }
    }
}
