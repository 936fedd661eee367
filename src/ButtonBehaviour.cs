// A floor button of a level: reports objects entering (true) and leaving (false) its trigger.
using System;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class ButtonBehaviour : MonoBehaviour
    {
        public Animation animaButton;

        public event Action<bool, GameObject> onCollision;

        private void OnTriggerEnter(Collider other)
        {
            if (onCollision != null)
                onCollision(true, other.gameObject);
        }

        private void OnTriggerExit(Collider other)
        {
            if (onCollision != null)
                onCollision(false, other.gameObject);
        }
    }
}
