/*
 * Shows a model float in a Text, multiplied by Factor and clamped to MinValue..MaxValue, and
 * refreshes it whenever the named field changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class ValueUpdater : BaseBindableBehaviour
    {
        public bool CovertToInt;
        public Text Text;
        public string dataname = string.Empty;
        public float Factor = 1;
        public float MinValue = float.MinValue;
        public float MaxValue = float.MaxValue;

        void Start()
        {
            BindChangeField(dataname, OnChange);
            OnChange();
        }

        void OnChange()
        {
            var value = Mathf.Clamp(Main.Instance.Data.GetFloat(dataname) * Factor, MinValue, MaxValue);

            // Rounding is upward, so 2.1 shows as 3 and -2.9 as -2.
            if (CovertToInt)
                Text.text = Mathf.CeilToInt(value).ToString();
            else
                Text.text = value.ToString();
        }
    }
}
