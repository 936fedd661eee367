/*
 * Fades a canvas in or out over 0.2 seconds whenever the "weapon_select_panel_state" model flag
 * changes, using a ContinuesPath that is ticked in Update. The canvas is enabled before a fade-in
 * and disabled only after a fade-out finishes. Raycast blocking and interactability are set only
 * once the fade ends.
 */
namespace DalriVex.FlatArmy
{
	using UnityEngine.UI;
	using UnityEngine;

	public class DeathInfoControl : BaseBindableBehaviour
	{
		[SerializeField]
		private UnityEngine.CanvasGroup canvasGroup;

		[SerializeField]
		private UnityEngine.Canvas canvas;

		private ContinuesPath path;

		private float swapDuration = 0.2f;

		private void Awake()
		{
			canvas.enabled = false;
		}
		
		private void Start()
		{
			BindChangeField("weapon_select_panel_state", OnChangeState);
			OnChangeState();
		}

		private void OnChangeState()
		{
			var state = Model.GetBool("weapon_select_panel_state");

			if (state)
			{
				canvasGroup.alpha = 0;
				canvas.enabled = true;
			}

			// A new path replaces any fade in progress, so a quick toggle restarts from the new
			// state instead of queueing behind the old fade.
			path = new ContinuesPath();

			path.Add(new DContinueActionWithPath((p) =>
			{
				var t = Mathf.Clamp01(p.DeltaF / swapDuration);

				if (state)
				{
					canvasGroup.alpha = t;
				}
				else
				{
					canvasGroup.alpha = 1f - t;
				}

				if (p.DeltaF < swapDuration)
				{
					return Statuses.Wait;
				}
				else
				{
					{
						canvasGroup.blocksRaycasts = state;
						canvasGroup.interactable = state;
						canvasGroup.alpha = state ? 1 : 0;
						if (!state)
						{
							canvas.enabled = false;
						}

						return Statuses.Next;
					}
				}
			}));
		}

		private void Update()
		{
			if (path != null)
				path.Update();
		}
	}

}
