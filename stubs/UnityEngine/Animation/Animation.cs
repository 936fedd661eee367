// Stand-in for UnityEngine.Animation (legacy), AnimationState and their enums: which clips play, on which layer, with what weight.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public class AnimationState
    {
        public string name;
        public bool enabled;
        public float weight;
        public int layer;
        public float speed = 1f;
        public float time;
        public AnimationBlendMode blendMode;
    }

    public class Animation : Behaviour
    {
        // The clips are art, which is blank here: a clip asked for by name is there, as an empty one.
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!states.TryGetValue(name, out s))
                    states[name] = s = new AnimationState { name = name };
                return s;
            }
        }

        /// <summary>
        /// Counts only the names asked for so far, since states are made on first use.
        /// </summary>
        public int GetClipCount()
        {
            return states.Count;
        }

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[animation];
            foreach (AnimationState o in states.Values)
            {
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer))
                    Stop(o.name);
            }
            s.enabled = true;
            s.weight = 1f;
            return true;
        }

        /// <summary>
        /// Switches at once and ignores fadeLength, where Unity fades over that many seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            Play(animation, mode);
        }

        /// <summary>
        /// The weight jumps to targetWeight at once, where Unity moves it there over fadeLength.
        /// </summary>
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState s = this[animation];
            s.enabled = true;
            s.weight = targetWeight;
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            s.enabled = false;
            s.time = 0f;
        }

        public void SyncLayer(int layer)
        {
            AnimationState lead = null;
            foreach (AnimationState s in states.Values)
            {
                if (s.layer != layer || !s.enabled)
                    continue;
                if (lead == null)
                    lead = s;
                s.time = lead.time;
            }
        }
    }
}
