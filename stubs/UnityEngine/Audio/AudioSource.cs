// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and AudioRolloffMode: what plays, how loud, timed by the clip's length.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public partial class AudioClip : Object
    {
        // Seconds of sound; blank placeholder clips have none.
        internal float length;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float endTime, oneShotEnd = float.MinValue;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                    return false;
                // Here isPlaying comes only from comparing Time.time with the computed end times,
                // not from any audio output as in Unity, and a looping Play stays true until Stop.
                return (playing && (loop || Time.time < endTime)) || Time.time < oneShotEnd;
            }
        }

        void OnEnable()
        {
            if (playOnAwake)
                Play();
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
                return;
            playing = true;
            endTime = Time.time + Length(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null || !isActiveAndEnabled)
                return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.time + Length(clip));
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = float.MinValue;
        }

        float Length(AudioClip c)
        {
            return c.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
        }
    }
}
