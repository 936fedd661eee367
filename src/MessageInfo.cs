using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Holds the parts of the message box prefab that MessageBox shows, hides and animates.
    /// </summary>
    internal class MessageInfo : MonoBehaviour
    {
        public Canvas canvas;
        public Text Text;
        public CanvasGroup group;
        public ButtonControl ButtonPrefab;
        public RectTransform Recttransform;
        /// <summary>
        /// Maps open progress from 0 to 1 onto the window scale.
        /// </summary>
        public AnimationCurve Animation;
    }
}
