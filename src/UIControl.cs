// A UI element shown or hidden by the bool model field named by dataName.
namespace DalriVex.FlatArmy
{
    public class UIControl : BaseBindableBehaviour
    {
        public string dataName;

        protected virtual void Start()
        {
            BindChangeField(dataName, OnChange);
            OnChange();
        }

        private void OnChange()
        {
            gameObject.SetActive(Model.GetBool(dataName, gameObject.activeSelf));
        }
    }
}
