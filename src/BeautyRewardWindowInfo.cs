using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Layout holder for a reward window, linking its text, groups, item view, separators and
    /// effect objects.
    /// </summary>
    public class BeautyRewardWindowInfo : MonoBehaviour
    {
        public Text Name;
        public CanvasGroup TextGroup;
        public CanvasGroup group;
        public RewardItemInfo itemInfo;
        public GameObject ArmoryImage;
        public GameObject DamageImage;
        public LayoutElement BackgroundSeparator;
        /// <summary>
        /// These sizes are kept next to the separators they belong to.
        /// </summary>
        public float BackgroundSeparatorHeight;
        public LayoutElement ItemSeparator;
        public float ItemSeparatorWidth;
        public List<GameObject> effects;
    }
}
