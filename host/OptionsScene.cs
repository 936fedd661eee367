// The hangar scene's options panel as the engine would load it: OptionsControl's templates, the sticks selector,
// the tutorial (the game's Checkbox), sound and short-round toggles, the server slider, the legal text panel and the autoplay tool.
using System;
using System.Collections.Generic;
using System.Linq;
using DalriVex.FlatArmy;
using UnityEngine;
using UnityEngine.UI;

namespace FlatArmy.Host
{
    public static class OptionsScene
    {
        public static OptionsControl Create()
        {
            // The panel is shown only while the game's "panel" is the options; its controls start as the scene loads, then it hides.
            var screen = new GameObject("options");
            var root = new GameObject("options_panel");
            Child(root.transform, screen);
            root.SetActive(false); // Awake runs once the fields are set, as when the scene loads
            var options = root.AddComponent<OptionsControl>();
            options.localePrefab = Child(new GameObject("locale").AddComponent<ButtonControl>(), root);
            Child(new GameObject("icon").AddComponent<Image>(), options.localePrefab.gameObject);
            options.LocalItems = Enum.GetValues(typeof(Options.LanguageEnum)).Cast<Options.LanguageEnum>()
                .Select(o => new OptionsControl.LocaleItem { Language = o }).ToList();
            options.tabs = new List<Toggle> { Child(new GameObject("tab").AddComponent<Toggle>(), root) };
            options.inputPrefab = Child(new GameObject("input").AddComponent<InputField>().gameObject.AddComponent<CustomInputField>(), root);
            options.inputPrefab.LabelText = Child(new GameObject("label").AddComponent<Text>(), options.inputPrefab.gameObject);
            Child(new GameObject("sticks").AddComponent<ListItemSelector>(), root).dataName = "sticks_type_selector";
            Child(new GameObject("panel").AddComponent<OptionsWidget>(), root).dataName = "panel";
            // The tutorials' toggles: the game's Checkbox on a toggle, bound to the field OptionsControl keeps.
            foreach (var name in new[] { "tutorial_craft_toggle", "tutorial_perks_toggle" })
            {
                var box = Child(new GameObject(name).AddComponent<Toggle>(), root).gameObject.AddComponent<Checkbox>();
                box.dataname = name;
                box.TargetToggle = box.GetComponent<Toggle>();
            }
            // The toggles of the settings the game reads: the music, the sound effects, the 60 s round.
            Setting(root, "sound_music", Options.SoundMusic, v => Options.SoundMusic = v);
            Setting(root, "sound_effects", Options.SoundEffects, v => Options.SoundEffects = v);
            Setting(root, "short_round", Options.IsShortRound, v => Options.IsShortRound = v);
            Child(new GameObject("server_select").AddComponent<Slider>(), root).gameObject.AddComponent<ServerSelect>();
            // The panel's buttons: logins, resets, the legal texts, the debug tools and the sticks selector's arrows.
            Program.Buttons(root, OptionsControl.Events.Facebook, OptionsControl.Events.Gpgs, OptionsControl.Events.ResetCredentials, OptionsControl.Events.ResetValues,
                OptionsControl.Events.SaveAndRestart, OptionsControl.Events.GetAllItems, OptionsControl.Events.StartAutoplay, "report_bug", "terms_of_use", "policy",
                "sticks_type_selector_next", "sticks_type_selector_prev");
            // The autoplay tool goes on playing in the main screen that it opens.
            screen.AddComponent(typeof(Main).Assembly.GetType("DalriVex.FlatArmy.TestingBalance"));
            root.SetActive(true);
            // Its part is made last, so that the controls start before it hides them.
            root.transform.SetParent(Program.Part(screen.transform, PanelEnum.Options).transform, false);
            // The legal texts' panel (the options' terms of use and policy), with its ok button.
            Program.Part(screen.transform, "panel", shown => shown != null && (Convert.ToInt32(shown) == (int)PanelEnum.TermsOfUse || Convert.ToInt32(shown) == (int)PanelEnum.PrivacyPolicy), "agreement_ok");
            return options;
        }

        static void Setting(GameObject root, string name, bool value, Action<bool> setting)
        {
            var toggle = Child(new GameObject(name).AddComponent<OptionsWidget>(), root);
            toggle.dataName = name;
            toggle.gameObject.AddComponent<ButtonControl>().dataName = name; // its click
            toggle.setting = setting;
            Main.Instance.Data.Set(name, value);
        }

        static T Child<T>(T child, GameObject parent) where T : Component
        {
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }

    // The scene's widgets that the game has no class for: a toggle its name's click flips, the legal text panel that shows its lines.
    public class OptionsWidget : BaseBindableBehaviour
    {
        public string dataName;
        public Action<bool> setting; // a setting's toggle hands its value on

        private void Start()
        {
            if (dataName == "panel")
                BindChangeField(dataName, ShowText);
            else
                BindEvent(dataName, () => Model.Set(dataName, !Model.GetBool(dataName)));
            if (setting != null)
                BindChangeField(dataName, () => setting(Model.GetBool(dataName)));
        }

        private void ShowText()
        {
            var panel = (PanelEnum)Model.GetInt(dataName);
            if (panel == PanelEnum.TermsOfUse || panel == PanelEnum.PrivacyPolicy)
                foreach (var line in panel == PanelEnum.TermsOfUse ? StuffManager.Instance.TermsOfUse : StuffManager.Instance.PrivacyPolicy)
                    Debug.Log("[" + panel + "] " + line);
        }
    }

    // A scene part's content (Program.Part), shown while the game's field passes the test.
    public class PanelContent : BaseBindableBehaviour
    {
        public GameObject content;
        public string field;
        public Func<object, bool> shows;

        private void Start()
        {
            BindChangeField(field, Show);
            Show();
        }

        private void Show()
        {
            content.SetActive(shows(Model.Get(field)));
        }
    }

    // A touch stick as StickerButtonControl shows it: hidden or disabled by the game, it lets go with no direction.
    public class StickWidget : BaseBindableBehaviour
    {
        public StickerType type;

        public static bool Shown(StickerType type)
        {
            return Main.Instance.Data.Get<bool>(StickerButtonControl.GetEnabledDataname(type), true) && Main.Instance.Data.Get<bool>(StickerButtonControl.GetVisibleDataname(type), true);
        }

        private void Start()
        {
            BindChangeField(StickerButtonControl.GetEnabledDataname(type), Release);
            BindChangeField(StickerButtonControl.GetVisibleDataname(type), Release);
        }

        private void Release()
        {
            if (!Shown(type))
                InGameInputControl.Instance.SetStick(type, Vector2.zero, false);
        }
    }
}
