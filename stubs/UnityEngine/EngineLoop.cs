// Stand-in for the engine's player loop: life cycle calls, frames, destruction. Entry for host and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();
        static double fixedAccum;
        internal static bool creatingAsset;
        internal static bool suspended;
        internal static int fixedSteps;
        internal static event Action FixedStep;
        internal static event Action OnReset;

        internal static void Register(GameObject go)
        {
            if (!go.isAsset)
                objects.Add(go);
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            return objects.ToArray();
        }

        internal static void Added(Component c)
        {
            if (c.go.isAsset || !(c is Behaviour b))
                return;
            behaviours.Add(b);
            if (!suspended)
                Wake(b);
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken && !b.destroyed && b.go.activeInHierarchy)
            {
                b.awoken = true;
                Call(b, "Awake", null, false);
            }
            Refresh(b);
        }

        internal static void Refresh(Behaviour b)
        {
            bool should = b.awoken && b.enabled && !b.destroyed && b.go.activeInHierarchy;
            if (should == b.live)
                return;
            b.live = should;
            Call(b, should ? "OnEnable" : "OnDisable", null, false);
        }

        internal static void RefreshTree(Transform root)
        {
            List<GameObject> tree = new List<GameObject>();
            Walk(root, tree);
            foreach (GameObject go in tree)
            {
                if (go.destroyed || go.isAsset)
                    continue;
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is Behaviour b))
                        continue;
                    if (active)
                        Wake(b);
                    else
                    {
                        Refresh(b);
                        if (b is MonoBehaviour mb)
                            mb.StopAllCoroutines();
                    }
                }
            }
        }

        static void Walk(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t.children.ToArray())
                Walk(child, list);
        }

        static MethodInfo Find(Type type, string name, bool withArg)
        {
            string key = type.FullName + ":" + name;
            MethodInfo[] found;
            if (!methods.TryGetValue(key, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                            list.Add(m);
                    }
                }
                found = list.ToArray();
                methods[key] = found;
            }
            foreach (MethodInfo m in found)
            {
                if (m.GetParameters().Length == 0 || withArg)
                    return m;
            }
            return null;
        }

        internal static bool Call(Behaviour b, string name, object arg, bool withArg)
        {
            MethodInfo m = Find(b.GetType(), name, withArg);
            if (m == null)
                return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            object result;
            try
            {
                result = m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return true;
            }
            // Here any message that returns an IEnumerator is started as a coroutine, Update and
            // Awake included; Unity does this for Start but refuses it for messages such as
            // Update.
            if (result is IEnumerator routine && b is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                mb.StartCoroutine(routine);
            return true;
        }

        public static void RunFrame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            SceneManager.ProcessPending();
            fixedAccum += Time.deltaTime;
            while (fixedAccum >= Time.fixedDeltaTime - 1e-6 && Time.fixedDeltaTime > 0f)
            {
                fixedAccum -= Time.fixedDeltaTime;
                fixedSteps++;
                Time.SetFixed(true);
                Phase("FixedUpdate");
                if (FixedStep != null)
                    FixedStep();
                StepCoroutines(Coroutine.Phase.Fixed);
                Time.SetFixed(false);
            }
            // Start runs only after this frame's fixed steps, and FixedUpdate skips behaviours
            // that have not started, so a new behaviour gets no FixedUpdate in its first frame;
            // Unity calls Start before the first FixedUpdate.
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.live && b is MonoBehaviour mb && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start", null, false);
                }
            }
            Phase("Update");
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b is MonoBehaviour mb && !mb.destroyed)
                    mb.RunInvokes();
            }
            StepCoroutines(Coroutine.Phase.Update);
            Phase("LateUpdate");
            // WaitForEndOfFrame routines resume right after LateUpdate here; Unity resumes them
            // after the frame has been rendered, and this loop does no rendering.
            StepCoroutines(Coroutine.Phase.EndOfFrame);
            foreach (KeyValuePair<Object, float> p in pendingDestroy.ToArray())
            {
                if (p.Value <= Time.time)
                {
                    pendingDestroy.Remove(p);
                    DestroyNow(p.Key);
                }
            }
        }

        static void Phase(string name)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.live && b is MonoBehaviour mb && mb.started)
                    Call(mb, name, null, false);
            }
        }

        static void StepCoroutines(Coroutine.Phase phase)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b is MonoBehaviour mb && mb.coroutines.Count > 0 && !mb.destroyed)
                {
                    foreach (Coroutine c in mb.coroutines.ToArray())
                        c.Step(phase);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                Walk(go.transform, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                        DestroyComponent(c);
                }
                if (go.transform.parentInternal != null)
                    go.transform.parentInternal.children.Remove(go.transform);
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    objects.Remove(g);
                }
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (obj is Component comp)
            {
                DestroyComponent(comp);
                comp.go.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.live)
                {
                    b.live = false;
                    Call(b, "OnDisable", null, false);
                }
                if (b.awoken)
                    Call(b, "OnDestroy", null, false);
                if (b is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    mb.CancelInvoke();
                }
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // Unloads the scene: destroys every root object not kept by DontDestroyOnLoad.
        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentInternal == null && !go.dontDestroy)
                    DestroyNow(go);
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentInternal == null)
                    DestroyNow(go);
            }
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            fixedAccum = 0;
            fixedSteps = 0;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Resources.Reset();
            if (OnReset != null)
                OnReset();
        }
    }
}
