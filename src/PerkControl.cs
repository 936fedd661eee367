/*
 * Shows a scrollable list of perk cards and lets the player spend points on them before
 * committing. Each click in PerkClick raises a card's level and lowers the local point count.
 * These pending changes live only in currentPerks and currentPerkPoint until Apply copies the
 * levels onto CharacterData and stores the remaining points. Revert and rebuild both go through
 * UpdatePerksLevels, which reloads the saved levels onto the cards. A reset first asks through a
 * message box, and the answer comes back on "messagebox_closed" to ResetAnswer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DalriVex.FSM;

namespace DalriVex.FlatArmy {
	public class PerkControl : BaseBindableBehaviour {
		[SerializeField]
		private PerkCard perkPrefab;
		[SerializeField]
		private RectTransform scrollContent;
		/// <summary>
		/// Layout for BuildPerks: each row takes height plus spacing (150 units), and the spacing
		/// also serves as the top margin.
		/// </summary>
		private float perksSpacing = 20;
		private float perksHeight = 130;

		/// <summary>
		/// One card per perk, created in BuildPerks and destroyed when it runs again.
		/// </summary>
		private List<PerkCard> perkCards;
		/// <summary>
		/// Pending levels keyed by perk type. They start as a copy of the character's levels and
		/// only reach CharacterData through Apply.
		/// </summary>
		private Dictionary<PerkTypeEnum, PerkInfo> currentPerks;

		/// <summary>
		/// Points left after pending clicks. BuildPerks, UpdatePerksLevels and a confirmed reset
		/// set it back from CharacterData.PerkPoints.
		/// </summary>
		private int currentPerkPoint;

		private void Start() {
			currentPerks = new Dictionary<PerkTypeEnum, PerkInfo>();
			// The template stays hidden so that only its clones make up the list.
			perkPrefab.gameObject.SetActive(false);
			perkCards = new List<PerkCard>();

			BindChangeField(CharacterData.Fields.RebuildPerks, UpdatePerksLevels);
			BindChangeField("panel", CheckBlinkButtons);
			BindEvent("back", CheckBlinkButtons);
			BindEvent("messagebox_closed", ResetAnswer);
			BindEvent("apply_perks", Apply);
			BindEvent("revert_perks", UpdatePerksLevels);
			BindEvent("reset_perks", Reset);
			BuildPerks();
			CheckBlinkButtons();
		}

		/// <summary>
		/// Args[0] is the message box key and Args[1] the answer as an int. Only a YES to
		/// "perks_reset" changes anything.
		/// </summary>
		private void ResetAnswer(ZEventArgs args) {
			var eventKey = args.Args[0].ToString();
			var eventAnswer = (int)args.Args[1];
			if (eventKey == "perks_reset") {
				if (eventAnswer == (int)MessageBoxResult.YES) {
					int gold = CharacterData.Instance.GetCurrency(CurrencyEnum.Gold);
					// Without enough gold, another message box is shown and the perks, points and
					// gold stay unchanged.
					if (gold < ServerSettings.PerkResetPrice) {
						Main.Send("messagebox_show", this, MessageContent.GetWindow("isnt_enough_gold", L._("isnt_enough_gold"), new string[] { "yes", "no" }));
						return;
					}
					foreach (var perk in CharacterData.Instance.GetAllPerks()) {
						perk.level = 0;
					}
					perkCards.ForEach(c => {
						c.ResetInteractable();
					});
					// Levels are zeroed first so that this redraw shows every card at 0.
					UpdatePerksLevels();
					// Points are rebuilt from character level, not from what was spent. For
					// example, level 5 with 3 points per level gives (5-1)*3 = 12.
					CharacterData.Instance.PerkPoints = (CharacterData.Instance.Level - 1) * ServerSettings.PerkPointsPerLevel;
					Main.Instance.Data.Set(CharacterData.Fields.PlayerPerksPoints, CharacterData.Instance.PerkPoints);
					currentPerkPoint = CharacterData.Instance.PerkPoints;
					CheckBlinkButtons();
					CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, -ServerSettings.PerkResetPrice);

					Center.SGAnalytics.LogEvent("Perks", "Reset", string.Empty, CharacterData.Instance.PerkPoints);

					CharacterData.Manager.NeedSave();
				}
			}
		}

		private void Reset() {
			Main.Send("messagebox_show", this, MessageContent.GetWindow("perks_reset", L._("perks_reset_question", ServerSettings.PerkResetPrice), new string[] { "yes", "no" }));
		}

		/// <summary>
		/// Writes every pending entry to CharacterData: existing perks are updated in place and
		/// missing ones are added. An event is logged for each entry.
		/// </summary>
		private void Apply() {
			var perks = CharacterData.Instance.GetAllPerks();
			foreach (var pair in currentPerks) {
				var perk = perks.FirstOrDefault(o => o.PerkType == pair.Key);
				if (perk != null) {
					perk.level = pair.Value.level;
				} else {
					CharacterData.Instance.AddPerk(new PerkInfo(pair.Value.stuffId, pair.Value.level));
				}

				Center.SGAnalytics.LogEvent("Perks", "Up", string.Empty, pair.Value.Perk.Id);
			}


			// BuildCurrentPerks then re-copies the levels that were just committed, so the pending
			// state equals the saved state.
			CharacterData.Instance.PerkPoints = currentPerkPoint;
			BuildCurrentPerks();
			Model.Set(ButtonControl.GetEnabledKey("revert_perks"), false);
			Model.Set(ButtonControl.GetEnabledKey("apply_perks"), false);
			CheckResetButton();
			perkCards.ForEach(c => {
				c.ResetInteractable();
			});
			CharacterData.Manager.NeedSave();

		}

		/// <summary>
		/// Drops all pending changes and pushes the saved levels and points back onto the cards.
		/// </summary>
		private void UpdatePerksLevels() {
			currentPerkPoint = CharacterData.Instance.PerkPoints;
			Main.Instance.Data.Set(CharacterData.Fields.PlayerPerksPoints, CharacterData.Instance.PerkPoints);
			Model.Set(ButtonControl.GetEnabledKey("revert_perks"), false);
			Model.Set(ButtonControl.GetEnabledKey("apply_perks"), false);
			BuildCurrentPerks();
			foreach (var pair in currentPerks) {
				// Relies on BuildPerks having made a card for every perk in currentPerks;
				// otherwise card is null.
				var card = perkCards.FirstOrDefault(p => p.Perk == pair.Value.Perk);
				card.SetLevel(pair.Value.level);
			}
			CheckResetButton();
			CheckBlinkButtons();
		}

		/// <summary>
		/// Add throws if two perks share a PerkType.
		/// </summary>
		private void BuildCurrentPerks() {
			currentPerks.Clear();
			foreach (var perk in StuffManager.Instance.Perks) {
				currentPerks.Add(perk.PerkType, new PerkInfo(perk.Id, CharacterData.Instance.GetPerkLevel(perk.PerkType)));
			}
		}

		private void CheckResetButton() {
			// Reset is enabled only while some saved perk has a level above 0.
			if (CharacterData.Instance.GetAllPerks().Sum(o => o.level) == 0) {
				Model.Set(ButtonControl.GetEnabledKey("reset_perks"), false);

			} else {
				Model.Set(ButtonControl.GetEnabledKey("reset_perks"), true);
			}

		}

		private void BuildPerks() {
			perkCards.ForEach(p => {
				Destroy(p.gameObject);
			});
			perkCards.Clear();

			BuildCurrentPerks();

			int index = 0;
			float rowStep = perksHeight + perksSpacing;
			// Cards are laid out in order of RequiredLevel.
			foreach (var perk in currentPerks.OrderBy(p => p.Value.Perk.RequiredLevel)) {
				PerkCard newPerk = perkPrefab.Clone() as PerkCard;
				newPerk.Set(perk.Value.Perk, perk.Value.level, PerkClick);

				// Cards stack downward. Index 2 sits at y = -(2*150+20) = -320.
				newPerk.Rect.anchoredPosition = -Vector2.up * (index * rowStep + perksSpacing);

				perkCards.Add(newPerk);
				index++;
			}
			// Content height covers every row plus a bottom margin. Five cards give 5*150+20 =
			// 770.
			scrollContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, index * rowStep + perksSpacing);
			scrollContent.anchoredPosition = Vector2.zero;

			currentPerkPoint = CharacterData.Instance.PerkPoints;
			Main.Instance.Data.Set(CharacterData.Fields.PlayerPerksPoints, CharacterData.Instance.PerkPoints);
			Model.Set(ButtonControl.GetEnabledKey("revert_perks"), false);
			Model.Set(ButtonControl.GetEnabledKey("apply_perks"), false);
			CheckResetButton();
		}

		/// <summary>
		/// A click is ignored if the perk costs more than the pending points or its card is already
		/// at MaxPerkLevel.
		/// </summary>
		private void PerkClick(StuffPerk perk) {
			if (perk.Cost > currentPerkPoint) {
				return;
			}
			var card = perkCards.FirstOrDefault(p => p.Perk == perk);
			if (card.PerkLevel >= perk.MaxPerkLevel) {
				return;
			}
			card.SetLevel(card.PerkLevel + 1);
			currentPerkPoint -= perk.Cost;
			Main.Instance.Data.Set(CharacterData.Fields.PlayerPerksPoints, currentPerkPoint);
			// Guards a perk type missing from currentPerks so that the increment below has an
			// entry.
			if (!currentPerks.ContainsKey(perk.PerkType)) {
				currentPerks.Add(perk.PerkType, new PerkInfo(perk.Id, 0));
			}
			currentPerks[perk.PerkType].level++;
			Model.Set(ButtonControl.GetEnabledKey("revert_perks"), true);
			Model.Set(ButtonControl.GetEnabledKey("apply_perks"), true);
		}
		private void CheckBlinkButtons() {
			// Blinking is due when some unlocked perk costs no more than the pending points; the
			// back button blinks only on the main screen panel outside the main menu.
			bool needPerkUp = StuffManager.Instance.Perks.Count(p => p.RequiredLevel <= CharacterData.Instance.Level && p.Cost <= currentPerkPoint) > 0;
			Main.Instance.Data.Set(ButtonControl.GetBlinkKey("back"), needPerkUp && Main.Instance.Data.GetInt("panel") == (int)PanelEnum.MainScreen && !Main.Instance.Data.GetBool("main_menu"));
			// The perks button blink is broadcast on every check, whatever the panel.
			Main.Send("change_blink_button", this, "perks", needPerkUp);
		}
	}
}
