/*
 * Shows a countdown indicator for each body effect on the local player. An event carrying an
 * effect id and a duration resets that effect's indicator to full. Each frame the remaining time
 * drains until the fill reaches zero, and then the indicator hides itself.
 */
namespace DalriVex.FlatArmy
{
	using System;
	using System.Collections.Generic;
	using UnityEngine.UI;
	using UnityEngine;
	using System.Linq;
	using DalriVex.FSM;
	using DalriVex.Center;

	public class BodyEffectControl : BaseBindableBehaviour
	{
		public const string EffectChanged = "local_player_effect_changed";

		public List<EffectProgress> Effects;

		private void Start()
		{
			BindEvent(EffectChanged, OnChanged);
		}

		private void OnChanged(ZEventArgs args)
		{
			// Args[0] must be a boxed int, which is unboxed before the enum conversion, and
			// Args[1] must be a boxed float.
			var effect = (BodyEffectEnum)(int)args.Args[0];
			var value = (float)args.Args[1];
			var progress = Effects.FirstOrDefault(o => o.Effect == effect);

			if (progress != null)
			{
				progress.Obj.SetActive(value > 0);
				progress.Value = value;
				// The received value becomes both the remaining and the total time, so the fill is
				// the fraction left. A value of zero or less just hides the indicator.
				progress.MaxValue = value;
				progress.Progress.fillAmount = 1f;
			}
		}

		private void Update()
		{
			foreach (var effect in Effects)
			{
				if (effect.Obj.activeSelf)
				{
					effect.Value -= Time.deltaTime;

					// For example, MaxValue 4 with Value 1 left gives a fill of 0.25.
					var newVal = Mathf.Clamp01(effect.Value / effect.MaxValue);
					if (newVal > 0)
					{
						effect.Progress.fillAmount = newVal;
					}
					else
					{
						effect.Obj.SetActive(false);
					}
				}
			}
		}

		[Serializable]
		public class EffectProgress
		{
			public BodyEffectEnum Effect;

			public UnityEngine.UI.Image Progress;

			public GameObject Obj;

			public float Value { get; set; }

			public float MaxValue { get; set; }
		}
	}
}
