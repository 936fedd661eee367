// Binds the InputField on this object to the model: its text to dataName, its interactable state to DatanameEnabled.
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class InputFieldControl : BaseBindableBehaviour
    {
        public string dataName;

        public InputField InputFieldConponent
        {
            get { return GetComponent<InputField>(); }
        }

        public string DatanameEnabled
        {
            get { return dataName + "_enabled"; }
        }

        private void Start()
        {
            InputFieldConponent.onValueChanged.AddListener(text => Model.Set(dataName, text));
            BindChangeField(DatanameEnabled, OnEnabledChange);
            OnEnabledChange();
        }

        private void OnEnabledChange()
        {
            InputFieldConponent.interactable = Model.GetBool(DatanameEnabled, true);
        }
    }
}
