/*
 * Holds a tab's toggle and label, which ShopControl fills and switches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy {
	public class TabInfo : MonoBehaviour {
		public Toggle Toggle;
		public Text Text;
	}
}
