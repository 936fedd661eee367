// A queue of steps run in order from Update: a step returning Wait (or Continue) holds the path, Next moves on.
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex
{
    public enum Statuses
    {
        Wait,
        Next,
        Continue
    }

    public delegate Statuses DContinueAction();

    public delegate Statuses DContinueActionWithPath(ContinuesPath path);

    public delegate void DContinueVoidAction();

    public class ContinuesPath
    {
        private readonly List<DContinueActionWithPath> steps = new List<DContinueActionWithPath>();
        private float stepStart;

        /// <summary>
        /// Seconds spent in the current step.
        /// </summary>
        public float DeltaF
        {
            get { return Time.time - stepStart; }
        }

        public int Count
        {
            get { return steps.Count; }
        }

        public void Add(DContinueActionWithPath step)
        {
            if (steps.Count == 0)
                stepStart = Time.time;
            steps.Add(step);
        }

        public void Add(DContinueAction step)
        {
            Add(p => step());
        }

        public void Add(DContinueVoidAction step)
        {
            Add(p => { step(); return Statuses.Next; });
        }

        public void Clear()
        {
            steps.Clear();
        }

        public void Update()
        {
            // Steps that end at once let the next one run in the same update.
            while (steps.Count > 0)
            {
                var step = steps[0];
                if (step(this) != Statuses.Next)
                    return;
                if (steps.Count > 0 && ReferenceEquals(steps[0], step))
                    steps.RemoveAt(0);
                stepStart = Time.time;
            }
        }
    }
}
