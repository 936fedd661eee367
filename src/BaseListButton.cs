/*
 * Wraps this GameObject's Button, whose click handlers either run a delegate or store a value
 * under a name in shared data and then send it; Clone makes named, active siblings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
	public class BaseListButton : BaseBindableBehaviour
	{
		private Button button;

		protected virtual void Awake()
		{
			// Cached here, so the other methods need Awake to have run first.
			button = GetComponent <Button>();
		}

		public void AddAction(UnityEngine.Events.UnityAction action)
		{
			button.onClick.AddListener(action);
		}

		public void AddAction(string eventDataName, object objectToSet)
		{
			button.onClick.AddListener(delegate {
				// Stored before sending, so listeners can read the new value.
				Main.Instance.Data.Set(eventDataName, objectToSet);
				Main.Send(eventDataName, this, objectToSet);
			});
		}

		public BaseListButton Clone(string itemName)
		{
			BaseListButton clone = Instantiate(this);
			clone.transform.SetParentClear(this.transform.parent);
			clone.name = itemName;
			// Activated even when the template is inactive.
			clone.gameObject.SetActive(true);
			return clone;
		}

		public void SetInteractable(bool value)
		{
			button.interactable = value;
		}
	}
}
