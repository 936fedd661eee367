/*
 * Holds references to the common reward panel, which RewardWindow fills and fades.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class RewardWindowInfo : MonoBehaviour
    {
        public Text Text;
        public GameObject TextBrick;
        public CanvasGroup group;
        public RewardItemInfo itemInfo;
    }
}
