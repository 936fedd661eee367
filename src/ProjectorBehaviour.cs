// A projected effect (wall mark, blood, muzzle flash) shown for lifetime seconds; it keeps its facing under a mirrored FixScaleParent.
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class ProjectorBehaviour : MonoBehaviour
    {
        public float lifetime = 3f;

        public Transform FixScaleParent { get; set; }

        private void LateUpdate()
        {
            if (FixScaleParent == null)
                return;
            Vector3 s = transform.localScale, p = FixScaleParent.lossyScale;
            transform.localScale = new Vector3(Mathf.Abs(s.x) * Mathf.Sign(p.x), Mathf.Abs(s.y) * Mathf.Sign(p.y), Mathf.Abs(s.z) * Mathf.Sign(p.z));
        }
    }
}
