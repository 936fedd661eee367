/*
 * Animates a reward card placed under a chest. Set activates the card, puts it 20 units below the
 * parent's origin and makes it transparent. Update then eases it toward full opacity and 20 units
 * above. Set must run before Update, because Set fetches the canvas group that Update uses.
 */
namespace DalriVex.FlatArmy
{
	using UnityEngine;
	using UnityEngine.UI;

	public class RewardCard : MonoBehaviour
	{
		public Image mainIcon;

		public Text text;

		private CanvasGroup cgroup;

		private float startTime;

		private const float duration = 0.5f;

		public void Set(Transform parent, Sprite icon, Rarity rarity, int amount, bool paintIcon = false)
		{
			gameObject.SetActive(true);
			transform.SetParentClear(parent);
			transform.localPosition = new Vector3(0, -20, 0);
			cgroup = GetComponent<CanvasGroup>();
			cgroup.alpha = 0;
			startTime = Time.time;

			mainIcon.sprite = icon;
			if (paintIcon)
				mainIcon.color = Helper.GetRarityColor(rarity);

			if (text != null)
			{
				text.text = amount.ToString();
			}
		}

		private void Update()
		{
			if (Time.time < startTime)
				return;

			// Lerping by deltaTime over a duration closes a share of the remaining gap each frame.
			// Movement uses a quarter of the duration, so it settles faster than the fade.
			cgroup.alpha = Mathf.Lerp(cgroup.alpha, 1, Time.deltaTime / duration);
			transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(0, 20, 0),
				Time.deltaTime / (duration * 0.25f));
		}
	}
}
