/*
 * Builds and runs the options screen. Awake makes one language button per entry in LocalItems and
 * sets up the sticker-type selector. Start binds the remaining buttons, tutorial toggles and debug
 * number inputs to named model fields and events. Most handlers change CharacterData or Options,
 * then save or restart data loading through the "LoadDataState" state. Choosing a language is
 * split in two: OpenMessage remembers the choice and shows a yes/no box, and OnLanguageChanged
 * applies it when the box reports its result. OnEnable and OnDisable keep the game-services and
 * login button texts in step with their connection events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using DalriVex.Center;
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace DalriVex.FlatArmy
{
	public class OptionsControl : BaseBindableBehaviour
	{
		public ButtonControl localePrefab;
		public List<LocaleItem> LocalItems;
		public List<Toggle> tabs;
		public CustomInputField inputPrefab;


		/// <summary>
		/// Filled once in ConfigStickers, ordered by enum value; ControlsChanged falls back to it
		/// when the selector holds no item.
		/// </summary>
		private List<StickerInfo> stickersTypes;

		/// <summary>
		/// Holds the language between OpenMessage and the later "messagebox_closed" event, which
		/// does not carry the language itself.
		/// </summary>
		private Options.LanguageEnum selectedLanguage;

		[Serializable]
		public class LocaleItem
		{
			public Options.LanguageEnum Language;
			public Sprite Icon;
		}

		private static class Fields
		{
			public const string TutorialCombat = "tutorial_combat_toggle";
			public const string TutorialCraft = "tutorial_craft_toggle";
			public const string TutorialPerks = "tutorial_perks_toggle";
			public const string StickType = "sticks_type_selector";
		}

		public static class Events
		{
			public const string Facebook = "facebook_btn";
			public const string Gpgs = "gpgs_btn";
			public const string ResetTutorial = "reset_tutorial_btn";
			public const string ResetCredentials = "reset_credentials_btn";
			public const string ResetValues = "reset_values_btn";
			public const string SaveAndRestart = "save_and_restart";
			public const string StartAutoplay = "start_autoplay";
			public const string GetAllItems = "get_all_items";
		}

		private void Awake()
		{
			// The template is hidden so that only its clones show; each clone is switched on at
			// the end of its iteration.
			localePrefab.gameObject.SetActive(false);
			foreach (var item in LocalItems)
			{
				#region Instatiate

				ButtonControl loc = Instantiate(localePrefab);
				// The data name, such as "locale_" followed by the enum name, keys both the
				// button's text field and its click event.
				loc.dataName = "locale_" + item.Language;
				loc.transform.FindChild("icon").GetComponent<Image>().sprite = item.Icon;
				loc.transform.SetParentClear(localePrefab.transform.parent);

				#endregion

				// Copied into a local so each click handler captures the language of its own item.
				var lang = item.Language;
				Model.Set(ButtonControl.GetTextKey(loc.dataName), lang.ToString());
				BindEvent(loc.dataName, () => OpenMessage(lang));
				loc.gameObject.SetActive(true);
			}

			ConfigStickers();
		}

		private void OpenMessage(Options.LanguageEnum lang)
		{
			selectedLanguage = lang;
			Main.Send("messagebox_show", this, MessageContent.GetWindow("change_language", L._("select_lang_question", lang.ToString()), new[] { "yes", "no" }));
		}

		private void Start()
		{
			// Every message box closing raises this event, so OnLanguageChanged checks the window
			// id before acting.
			BindEvent("messagebox_closed", OnLanguageChanged);

			BindEvent("report_bug", () => { Main.Instance.PanelSelect(PanelEnum.ReportBug); });
			BindEvent("terms_of_use", () => { Main.Instance.PanelSelect(PanelEnum.TermsOfUse); });
			BindEvent("policy", () => { Main.Instance.PanelSelect(PanelEnum.PrivacyPolicy); });

			BindChangeField("panel", OnPanelChanged);

			BindEvent(Events.Facebook, OnFacebook);
			BindEvent(Events.Gpgs, OnGpgs);
			BindEvent(Events.ResetCredentials, OnResetCredentials);
			BindEvent(Events.ResetValues, OnResetValues);

			BindEvent(Events.SaveAndRestart, OnSaveAndRestart);

			BindEvent(Events.GetAllItems, GetAllItems);

			// The two tutorial toggles are two-way: the model starts from CharacterData, and each
			// later change writes the toggle's value back.
			Model.Set(Fields.TutorialCraft, CharacterData.Instance.TutorialCompleteCraft);
			Model.Set(Fields.TutorialPerks, CharacterData.Instance.TutorialCompletePerk);
			BindChangeField(Fields.TutorialCraft, () => CharacterData.Instance.TutorialCompleteCraft = Model.GetBool(Fields.TutorialCraft));
			BindChangeField(Fields.TutorialPerks, () => CharacterData.Instance.TutorialCompletePerk = Model.GetBool(Fields.TutorialPerks));

			UpdateGPG();
			UpdateFacebookButtonText(FacebookManager.IsLoggedIn);

			//testing // debug
			inputPrefab.gameObject.SetActive(false);
			AddTestingFields();
		}

		/// <summary>
		/// Debug: replaces the whole armory with one item of each weapon and armor of the stuff, then
		/// rebuilds and saves.
		/// </summary>
		private void GetAllItems()
		{
			CharacterData.Instance.ArmoryInfo.Weapons.Clear();
			CharacterData.Instance.ArmoryInfo.Armors.Clear();

			for (int i = 0; i < StuffManager.Instance.Weapons.Count; i++)
			{
				CharacterData.Instance.ArmoryInfo.Weapons.Add(WeaponItem.Create(StuffManager.Instance.Weapons[i].StuffId));
			}

			for (int i = 0; i < StuffManager.Instance.Armors.Count; i++)
			{
				CharacterData.Instance.ArmoryInfo.Armors.Add(ArmorItem.Create(StuffManager.Instance.Armors[i].StuffId));
			}

			Main.Send("rebuild_armory", null);
			CharacterData.Manager.NeedSave(true);
		}

		private void OnSaveAndRestart()
		{
			// Refunds one block of points per level above the first and resets every perk to level
			// 0; at level 5 with 3 points per level the player gets 12 points.
			CharacterData.Instance.PerkPoints = (CharacterData.Instance.Level - 1) * ServerSettings.PerkPointsPerLevel;
			foreach (var perk in CharacterData.Instance.GetAllPerks())
				perk.level = 0;

			CharacterData.Manager.NeedSave(true);
			// Saving is only requested here; re-entering the load state rebuilds the game from the
			// saved data.
			Main.Instance.StateMachine.ChangeState("LoadDataState");
		}

		private void AddTestingFields()
		{
			// Each field parses the typed text and applies it only when it is a whole number in
			// range; anything else leaves the value as it was.
			AddInput("level", text =>
			{
				int lvl = CharacterData.Instance.Level;
				// Accepts levels 1 to 40 only.
				if (int.TryParse(text, out lvl) && lvl > 0 && lvl < 41)
				{
					CharacterData.Instance.Level = lvl;
				}
			});
			AddInput("exp", text =>
			{
				var exp = CharacterData.Instance.Exp;
				if (int.TryParse(text, out exp) && exp >= 0)
				{
					CharacterData.Instance.SetExp(exp);
				}
			});
			AddInput("elo", text =>
			{
				var rating = (int)(float)CharacterData.Instance.Rating.Elo;
				// Elo is kept as a ProtectedFloat, so the accepted 0 to 8999 integer is cast back
				// on the way in.
				if (int.TryParse(text, out rating) && rating >= 0 && rating < 9000)
				{
					CharacterData.Instance.Rating.Elo = (ProtectedFloat)rating;
				}
			});
			AddInput("max elo", text =>
			{
				var rating = (int)(float)CharacterData.Instance.MaxRating.Elo;
				if (int.TryParse(text, out rating) && rating >= 0 && rating < 9000)
				{
					CharacterData.Instance.MaxRating.Elo = (ProtectedFloat)rating;
				}
			});
			AddInput("gold", text =>
			{
				var gold = CharacterData.Instance.GetCurrency(CurrencyEnum.Gold);
				if (int.TryParse(text, out gold) && gold >= 0)
				{
					// ChangeCurrency takes a difference, so the target is turned into a delta:
					// with 100 gold and "250" typed, 150 is added.
					CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, gold - CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
				}
			});
			AddInput("tags", text =>
			{
				var tags = CharacterData.Instance.GetCurrency(CurrencyEnum.Tags);
				if (int.TryParse(text, out tags) && tags >= 0)
				{
					CharacterData.Instance.ChangeCurrency(CurrencyEnum.Tags, tags - CharacterData.Instance.GetCurrency(CurrencyEnum.Tags));
				}
			});
		}

		private void AddInput(string label, UnityAction<string> listener)
		{
			// Each input is a clone of the hidden prefab; listeners copied from it are cleared so
			// that only the given one runs.
			var input = inputPrefab.Clone(true);
			input.LabelText.text = label;
			input.Input.text = String.Empty;
			input.Input.onValueChanged.RemoveAllListeners();
			input.Input.keyboardType = TouchScreenKeyboardType.NumberPad;
			input.Input.contentType = InputField.ContentType.IntegerNumber;
			// The listener runs on every change of the text, so values are applied while the
			// player types rather than on submit.
			input.Input.onValueChanged.AddListener(listener);
		}

		private void ConfigStickers()
		{
			// Builds one selector entry per sticker type ordered by enum value, so the list index
			// is expected to match the enum's int value, which the selector's index relies on.
			stickersTypes = Helper.GetEnumValues<StickerTypeEnum>()
				.Select((o) => { var info = new StickerInfo(); info.Type = o; return info; })
				.OrderBy(o => (int)o.Type)
				.ToList();

			// The selector index is the enum's int value, which matches the list position because
			// of the ordering above.
			Model.Set(ListItemSelector.IndexDataname(Fields.StickType), (int)Options.StickersType);
			Model.Set(ListItemSelector.ValuesDataname(Fields.StickType), stickersTypes.Cast<ISelectorItem>().ToList());

			BindChangeField(Fields.StickType, ControlsChanged);

			// Called once directly so the current type is logged when the screen is built.
			ControlsChanged();
		}

		private void ControlsChanged()
		{
			// Null when the selector has no chosen item yet; the stored option then decides which
			// item is used.
			var item = (StickerInfo)Model.Get(Fields.StickType);

			if (item == null)
			{
				item = stickersTypes.FirstOrDefault(o => o.Type == Options.StickersType);
			}
			else if (Options.StickersType != item.Type)
			{
				// The option is written only when the type really changed.
				Options.StickersType = item.Type;
			}

			SGAnalytics.LogEvent("Options", "ControlsChanged", ((int)item.Type).ToString());
		}

		private void OnResetValues()
		{
			Debug.LogWarning("CLEAR prefs Values");
			// The server and round flags are read before every pref is removed and written back
			// afterwards, so they are the only prefs that survive the reset.
			var testServer = Options.IsServerTest;
			var testShort = Options.IsShortRound;
			P31Prefs.removeAll();
			PlayerPrefs.Save();
			CharacterData.Instance.IapsShowTime.Clear();
			Options.IsServerTest = testServer;
			Options.IsShortRound = testShort;

			Options.Credentials.Save();
			// After the wipe the data is reloaded through the load state.
			CharacterData.Manager.NeedSave(false);
			Main.Instance.StateMachine.ChangeState("LoadDataState");
		}

		private void OnResetCredentials()
		{
			Debug.LogWarning("OnResetCredentials");
			// Same save-and-restore of the two flags as OnResetValues, but here the uid is cleared
			// and saved before the data is sent and the load state is re-entered.
			var testServer = Options.IsServerTest;
			var testShort = Options.IsShortRound;
			P31Prefs.removeAll();
			Options.Credentials.Uid = String.Empty;
			Options.Credentials.Save();
			Options.IsServerTest = testServer;
			Options.IsShortRound = testShort;

			WebClient.SendSavedData(String.Empty, CharacterData.Instance, true);
			PlayerPrefs.Save();
			Main.Instance.StateMachine.ChangeState("LoadDataState");
		}

		private void OnGpgs()
		{
			SGStoreGameServices.Authenticate(false);
		}

		private void OnEnable()
		{
			// Each subscription here is removed in OnDisable so a disabled screen gets no
			// callbacks.
			SGStoreGameServices.OnConnectResult += SGStoreGameServicesOnConnectResult;
			FacebookManager.OnLoginResult += UpdateFacebookButtonText;
			UpdateGPG();
		}

		private void OnDisable()
		{
			SGStoreGameServices.OnConnectResult -= SGStoreGameServicesOnConnectResult;
			FacebookManager.OnLoginResult -= UpdateFacebookButtonText;
		}

		private void SGStoreGameServicesOnConnectResult(bool result, string error)
		{
			UpdateGPG();
		}

		private void UpdateGPG()
		{
			// When connected the button is disabled and credentials are uploaded; this runs from
			// Start, OnEnable and every connect result, so the upload can repeat.
			if (SGStoreGameServices.IsConnected)
			{
				Model.Set(ButtonControl.GetEnabledKey(Events.Gpgs), false);
				Model.Set(ButtonControl.GetTextKey(Events.Gpgs), L._("connected"));
				CharacterData.Manager.UploadCredentials();
			}
			else
			{
				Model.Set(ButtonControl.GetEnabledKey(Events.Gpgs), true);
				Model.Set(ButtonControl.GetTextKey(Events.Gpgs), L._("connect"));
			}
		}

		private void OnFacebook()
		{
			if (FacebookManager.IsLoggedIn)
			{
				FacebookManager.Logout();
				// Logout updates the text at once; a login updates it later through the
				// OnLoginResult event.
				UpdateFacebookButtonText(false);
			}
			else
			{
				FacebookManager.Login();
			}
		}

		private void UpdateFacebookButtonText(bool state)
		{
			if (state)
			{
				Model.Set(ButtonControl.GetTextKey(Events.Facebook), L._("logout"));
			}
			else
			{
				Model.Set(ButtonControl.GetTextKey(Events.Facebook), L._("connect"));
			}
		}

		private void OnPanelChanged()
		{
			// Each time the options panel is selected the login text is refreshed and the first
			// tab is shown again.
			if (Model.Get<PanelEnum>("panel") == PanelEnum.Options)
			{
				UpdateFacebookButtonText(FacebookManager.IsLoggedIn);
				tabs[0].isOn = true;
			}
		}

		private void OnLanguageChanged(ZEventArgs args)
		{
			// Args[0] is the window id and Args[1] the pressed button index; 0 is "yes" in the
			// order given in OpenMessage.
			if (args.Args[0].ToString() == "change_language" && (int)args.Args[1] == (int)MessageBoxResult.YES)
			{
				Options.SetLanguage(selectedLanguage, s =>
				{
					Main.Instance.PanelSelect(PanelEnum.MainScreen);
					// Runs as the callback given to SetLanguage, after the language is set.
					SceneManager.LoadScene(2);
				});
			}
		}
	}
}
