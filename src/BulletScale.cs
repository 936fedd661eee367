/*
 * Grows an object from a tiny scale up to the scale it had in Awake over duration seconds after
 * each Reload, and widens any attached trail in step. Setting time to -1 marks the growth as done,
 * so Update stops writing the transform. Because time starts at 0, the growth also runs once at
 * spawn without a Reload.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class BulletScale : MonoBehaviour
    {
        public float duration = 1f;

        private float time;
        private TrailRenderer trail;

        private Vector3 originScale = Vector3.one;
        /// <summary>
        /// A near-zero scale rather than zero; its x value is also the starting width of the trail.
        /// </summary>
        private Vector3 smallScale = Vector3.one * 0.0001f;
        private Vector2 trailWidth = Vector2.zero;

        void Awake()
        {
            originScale = transform.localScale;

            trail = GetComponent<TrailRenderer>();
            if (trail != null)
            {
                trailWidth = new Vector2(trail.startWidth, trail.endWidth);
            }
        }

        public void Reload()
        {
            transform.localScale = smallScale;
            time = 0f;
        }

        void Update()
        {
            if (time > -1)
            {
                time += Time.deltaTime;

                // Example: with duration 1 and 0.5 s elapsed, p is 0.5, halfway between the tiny
                // scale and the original one.
                float p = Mathf.Clamp01(time / duration);

                transform.localScale = Vector3.Lerp(smallScale, originScale, p);

                if(trail != null)
                {
                    trail.startWidth = Mathf.Lerp(smallScale.x, trailWidth.x, p);
                    trail.endWidth = Mathf.Lerp(smallScale.x, trailWidth.y, p);
                }


                // The last frame has already set p to 1, so the object is left at full size before
                // growth stops.
                if (time > duration)
                {
                    time = -1;
                }
            }
        }
    }
}
