// A breakable part of a level (Interactive layer): an explosion's hit lets its pieces fall.
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class WeakCliff : MonoBehaviour
    {
        public void TakeDamage()
        {
            foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>())
            {
                body.isKinematic = false;
                body.useGravity = true;
            }
        }
    }
}
