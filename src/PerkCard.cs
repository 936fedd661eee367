/*
 * Shows one perk as a card with its name, cost, description, lock state and a row of level bars.
 * Set fills the card and decides from the character's level whether it is open. SetLevel rebuilds
 * the bars and description and is also called by Set, so Set must run first to provide Perk.
 * Update hides the card's content while it is far off screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
	public class PerkCard : MonoBehaviour
	{

		[SerializeField]
		private Text headerText;
		[SerializeField]
		private Text descriptionText;
		[SerializeField]
		private Text costText;
		[SerializeField]
		private Text levelText;
		[SerializeField]
		private Image openIcon;
		[SerializeField]
		private Image closedIcon;
		[SerializeField]
		private GameObject barPrefab;
		[SerializeField]
		private Button button;

		public RectTransform Rect { get; private set; }

		public StuffPerk Perk { get; private set; }
		public int PerkLevel { get; private set; }

		private List<GameObject> levelBars;
		private GameObject content;

		/// <summary>
		/// True when the character's level meets the perk's required level; ResetInteractable puts
		/// the button back to this value.
		/// </summary>
		private bool opened;

		private void Awake()
		{
			Rect = transform as RectTransform;
			levelBars = new List<GameObject>();
			content = transform.FindChild("content").gameObject;
		}

		public void ResetInteractable()
		{
			button.interactable = opened;
		}

		private void Update()
		{
			var pos = Camera.main.WorldToScreenPoint(content.transform.position);
			var halfHeight = Screen.height * 0.5f;
			// The content stays active from half a screen below to half a screen above the visible
			// area; with a height of 1000 that is screen y between -500 and 1500.
			var onScreen = pos.y > -halfHeight && pos.y < halfHeight + Screen.height;
			if (content.activeSelf != onScreen)
			{
				content.SetActive(onScreen);
			}
		}

		public void Set(StuffPerk perk, int perkLevel, Action<StuffPerk> callback)
		{
			this.Perk = perk;
			this.PerkLevel = perkLevel;
			var level = CharacterData.Instance.Level;
			opened = perk.RequiredLevel <= level;
			headerText.text = perk.Name.ToUpper();
			costText.text = perk.Cost.ToString();
			SetLevel(perkLevel);

			if (callback != null)
			{
				// The click passes this card's perk to the callback.
				button.onClick.AddListener(() => callback(perk));
			}

			if (opened)
			{
				closedIcon.enabled = false;
			}
			else
			{
				button.interactable = false;
				openIcon.enabled = false;
				// A locked card keeps its button off and adds the required level to the header.
				headerText.text += String.Format(" - ({0}: {1})", L._("required_level").ToUpper(), perk.RequiredLevel);
			}
		}

		public void SetLevel(int perkLevel)
		{
			// Bars from an earlier call are destroyed before new ones are made.
			levelBars.ForEach((o) => Destroy(o));
			this.PerkLevel = perkLevel;
			descriptionText.text = Perk.GetDescription(perkLevel);

			barPrefab.SetActive(false);
			levelText.text = String.Format("{0} {1}/{2}", L._("level"), perkLevel.ToString(), Perk.MaxPerkLevel);

			for (int i = 1; i <= Perk.MaxPerkLevel; ++i)
			{
				var bar = Instantiate(barPrefab);
				bar.SetActive(true);
				bar.transform.SetParentClear(barPrefab.transform.parent);
				// Bar i is filled when the level is at least i; at level 2 of 5 the first two bars
				// are filled and the other three are empty.
				bar.transform.GetChild(0).GetComponent<Image>().enabled = (perkLevel >= i);
				levelBars.Add(bar);
			}
		}

	}
}
