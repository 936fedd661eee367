// Stand-in for UnityEngine.Coroutine and the yield instructions: a routine stepped by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Now,
            Update,
            Fixed,
            EndOfFrame
        }

        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Phase waitPhase;
        float waitUntil;
        Coroutine waitFor;
        int stamp;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal void Step(Phase phase)
        {
            if (done)
                return;
            if (phase != Phase.Now)
            {
                if (phase != waitPhase)
                    return;
                if (waitFor != null && !waitFor.done)
                    return;
                if (waitPhase == Phase.Update && (Time.time < waitUntil || Time.frameCount <= stamp))
                    return;
                if (waitPhase == Phase.Fixed && EngineLoop.fixedSteps <= stamp)
                    return;
            }
            waitFor = null;
            waitUntil = 0f;
            while (true)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done)
                    return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                // Only a coroutine, WaitForSeconds, WaitForFixedUpdate and WaitForEndOfFrame are
                // told apart here. Any other yielded value, such as an AsyncOperation, resumes
                // after one frame, whereas Unity holds an AsyncOperation until it is done.
                if (y is Coroutine other)
                {
                    waitFor = other;
                    waitPhase = Phase.Update;
                }
                else if (y is WaitForSeconds ws)
                {
                    waitUntil = Time.time + ws.seconds;
                    waitPhase = Phase.Update;
                }
                else if (y is WaitForFixedUpdate)
                    waitPhase = Phase.Fixed;
                else if (y is WaitForEndOfFrame)
                    waitPhase = Phase.EndOfFrame;
                else
                    waitPhase = Phase.Update;
                stamp = waitPhase == Phase.Fixed ? EngineLoop.fixedSteps : Time.frameCount;
                return;
            }
        }
    }
}
