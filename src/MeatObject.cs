// A chunk of meat of a ragdoll limb, hidden until the limb's joint breaks (BodyRagdoll).
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class MeatObject : MonoBehaviour
    {
        public void Enable()
        {
            gameObject.SetActive(true);
        }
    }
}
