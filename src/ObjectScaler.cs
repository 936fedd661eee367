/*
 * Pulses the object's uniform scale between minScale and maxScale over each period.
 */
using UnityEngine;

namespace DalriVex.FlatArmy {
    internal class ObjectScaler : MonoBehaviour {
        public float minScale = 0.01f;
        public float maxScale = 1;
        public float period = 1;

        private void Update() {
            // t is a triangle wave, 1 at the start and end of a period and 0 halfway; with period
            // 2 at time 0.5, t is 0.5 and the scale is midway.
            float t = (Time.time % period) / period;
            t = Mathf.Abs(t - 0.5f) * 2;
            transform.localScale = Vector3.one * Mathf.Lerp(this.minScale, this.maxScale, t);
        }
    }
}
