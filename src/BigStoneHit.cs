/*
 * Turns the first child object on or off; it needs at least one child.
 */
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class BigStoneHit : MonoBehaviour {
        public void Switch(bool value) {
            this.transform.GetChild(0).gameObject.SetActive(value);
        }
    }
}
