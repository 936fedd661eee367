using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Layout holder for one reward item: its icon, text and the group around that text.
    /// </summary>
    public class RewardItemInfo : MonoBehaviour
    {
        public Image Icon;
        public Text Content;
        public CanvasGroup ContentGroup;
    }
}
