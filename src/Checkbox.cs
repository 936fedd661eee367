using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Checkbox.
    /// </summary>
    public class Checkbox : BaseBindableBehaviour
    {
        /// <summary>
        /// The data name.
        /// </summary>
        public string dataname = string.Empty;
        /// <summary>
        /// The default state.
        /// </summary>
        public bool defaultState = false;

        public Toggle TargetToggle;
        public Text Text;

        // Use this for initialization
        void Start()
        {
            BindChangeField(dataname, new ActionEvent(OnChange));

            // Clears all listeners, including any added in the inspector, so the toggle only
            // writes to the model.
            TargetToggle.onValueChanged.RemoveAllListeners();
            TargetToggle.onValueChanged.AddListener(OnToggleChanged);
            if (!string.IsNullOrEmpty(LabelLocalKey) && Text != null)
                Text.text = L._(LabelLocalKey);

            // Pushes the stored value, or defaultState when the key is missing, into the toggle
            // once on start.
            OnChange();
        }
        /// <summary>
        /// Raises the change event.
        /// </summary>
        void OnChange()
        {
            var state = Model.GetBool(dataname, defaultState);
            // Sets isOn only on a real difference; setting it fires OnToggleChanged, which writes
            // the same value back to the model.
            if (state != TargetToggle.isOn)
                TargetToggle.isOn = state;
        }

        /// <summary>
        /// Changes the toggle.
        /// </summary>
        /// <param name="state">If set to <c>true</c> state.</param>
        private void OnToggleChanged(bool state)
        {
            Model.Set(dataname, state);
        }


        /// <summary>
        /// The localization key.
        /// </summary>
        public string LabelLocalKey = string.Empty;
    }
}
