/*
 * Fades a full-screen blood overlay in as the local player's health drops. Each overlay image gets
 * a random sprite and rotation once at start. Each frame a smoothed health value is eased toward
 * the player's health progress, forced back to 1 outside a started round or while dead, and then
 * mapped to the canvas group's alpha.
 */
namespace DalriVex.FlatArmy
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class BloodEffect : BaseBindableBehaviour
	{
		public List<UnityEngine.UI.Image> Images;

		public List<Sprite> Sprites;
		
		private CanvasGroup group;

		private float smoothedHealth;

		private void Start()
		{
			this.group = GetComponent<CanvasGroup>();
			group.alpha = 0f;
			ChooseImages();
		}

		private void Update()
		{
			if (Main.Instance.PhotonClient != null && Main.Instance.PhotonClient.LocalPlayer != null)
			{
				// Using Time.deltaTime as the lerp factor closes a fraction of the remaining gap
				// each frame, so the overlay changes gradually rather than jumping with every hit.
				this.smoothedHealth = Mathf.Lerp(this.smoothedHealth, Main.Instance.PhotonClient.LocalPlayer.HealthProgress, Time.deltaTime);
				if (Main.Instance.PhotonClient.CurrentRoom == null ||
					Main.Instance.PhotonClient.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
				{
					this.smoothedHealth = 1f;
				}
				
				if (!Main.Instance.PhotonClient.LocalPlayer.Alive)
				{
					this.smoothedHealth = 1f;
				}
				
				SetAlpha(group, 0.25f, 0.75f, this.smoothedHealth);
			}
		}

		private void ChooseImages()
		{
			foreach (var image in Images)
			{
				// Random.Range with int bounds excludes the upper bound, so every index from 0 to
				// Count-1 can be picked.
				image.sprite = Sprites[UnityEngine.Random.Range(0, Sprites.Count)];

				var rot = image.transform.eulerAngles;
				// A random z rotation in degrees.
				rot.z = UnityEngine.Random.Range(0, 360);
				image.transform.eulerAngles = rot;
			}
		}

		/// <summary>
		/// Maps value inversely to alpha: at or below min the overlay is fully opaque, at or above
		/// max it is invisible. With 0.25 and 0.75, a value of 0.5 gives 1 - (0.25 / 0.5) = 0.5.
		/// </summary>
		private void SetAlpha(CanvasGroup group, float min, float max, float value)
		{
			if (value <= min)
			{
				group.alpha = 1f;
			}
			else if (value >= max)
			{
				group.alpha = 0f;
			}
			else
			{
				group.alpha = 1 - ((value - min) / (max - min));
			}
		}
	}
}
