using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using DalriVex.FlatArmy;
using UnityEngine;

namespace FlatArmy.Host
{
    // Does the engine's part: creates the first scene's Main object, runs frames, and turns each line
    // typed on standard input into a touch on the shown widget it names (Line), or the device's (host/Device.cs).
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                Application.persistentDataPath = args[0];

            var lines = new ConcurrentQueue<string>();
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Enqueue(line);
                lines.Enqueue("quit");
            }) { IsBackground = true };
            input.Start();

            Start();
            const float frame = 1f / 60f;
            while (true)
            {
                string line;
                while (lines.TryDequeue(out line))
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                        continue;
                    if (words[0] == "quit")
                        return;
                    Debug.Log("> " + line);
                    try
                    {
                        Line(line, words);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex); // a typed mistake is logged and the game goes on
                    }
                }
                EngineLoop.RunFrame(frame);
                Thread.Sleep((int)(frame * 1000));
            }
        }

        // A typed line: what a touch on the scene's widgets would do.
        public static void Line(string line, string[] words)
        {
            var data = DalriVex.FlatArmy.Main.Instance.Data;
            // "? name..." prints those Data fields (what the scene's widgets show), or where the shown objects of that name
            // or component type are ("? LocalPlayer", "? MapPickupBonus", "? flag").
            if (words[0] == "?")
            {
                foreach (var name in words.Skip(1))
                    Debug.Log("? " + name + " = " + Show(data.Get(name) ?? Where(name)));
                return;
            }
            if (Device.Type(words))
                return; // a touch, a pause, a push (host/Device.cs)
            // The promo banner covers the screen: only a touch reaches it.
            if (DalriVex.Center.SGPromo.IsShowingBanner)
            {
                Debug.Log("[host] the promo banner covers the screen: only a tap (touch X Y) reaches it");
                return;
            }
            // A shown message box covers the screen: only its buttons are pressed.
            var box = data.Get(MessageBox.Fields.CurrentId);
            if (box != null && words[0] != "messagebox_button_press")
            {
                Debug.Log("[host] the message box " + box + " covers the screen: only its buttons (messagebox_button_press N) reach it");
                return;
            }
            bool hangar = DalriVex.FlatArmy.Main.Instance.StateMachine.StateName == "HangarState";
            int value;
            // "set name N" is a hangar button storing its own number: the burger menu's buttons of the panels no game event opens
            // ("set panel 6" the options, 8 the perks; they close the menu) and the missions panel's online tabs
            // ("set selected_online_status 1" the offline one); no other.
            if (words[0] == "set" && words.Length == 3)
            {
                if (!hangar || !int.TryParse(words[2], out value))
                    return;
                if (words[1] == "panel" && data.GetBool("main_menu") && (value == (int)PanelEnum.Options || value == (int)PanelEnum.Perks))
                    DalriVex.FlatArmy.Main.Instance.PanelSelect((PanelEnum)value);
                if (words[1] == "selected_online_status" && data.Get<PanelEnum>("panel") == PanelEnum.Missions && Enum.IsDefined(typeof(CombatModeEnum), value))
                    data.Set(words[1], value);
                return;
            }
            // "item weapons N" / "item armors N" is a click on the armory list's button of the N-th owned item, as its AddAction does;
            // the list is on the armory's panel.
            if (words[0] == "item" && words.Length == 3)
            {
                if (!hangar || data.Get<PanelEnum>("panel") != PanelEnum.Armory || !int.TryParse(words[2], out value))
                    return;
                var armory = CharacterData.Instance.ArmoryInfo;
                object item = words[1] == "armors" ? (object)armory.Armors.ElementAtOrDefault(value) : armory.Weapons.ElementAtOrDefault(value);
                if (item == null)
                    return;
                data.Set("current_selected_item", item);
                DalriVex.FlatArmy.Main.Send("current_selected_item", null, item);
                return;
            }
            // "stick Moving 1 0" pushes a touch stick (Moving, Shooting, Grenade, Melee) to x y; "stick Moving" lets it go.
            if (words[0] == "stick" && words.Length > 1)
            {
                Stick(words);
                return;
            }
            // "field text..." types the text into the shown input field of that name.
            string text = line.Trim().Substring(words[0].Length).Trim();
            var field = UnityEngine.Object.FindObjectsOfType<InputFieldControl>().FirstOrDefault(f => f.dataName == words[0]);
            if (field != null)
            {
                field.InputFieldConponent.text = text;
                return;
            }
            // "label text" types into the options' debug input of that label (spaces typed as '_': "max_elo 900").
            var debugInput = UnityEngine.Object.FindObjectsOfType<CustomInputField>().FirstOrDefault(f => f.isActiveAndEnabled && f.LabelText.text.Replace(' ', '_') == words[0]);
            if (debugInput != null)
            {
                debugInput.Input.text = text;
                return;
            }
            // "join_custom_room name": typed into the missions panel's room-name field, then its join button.
            if (words[0] == "join_custom_room")
            {
                var room = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.InputField>().FirstOrDefault(f => f.name == "room_name");
                if (room != null)
                {
                    room.text = text;
                    Press(words[0], 0);
                }
                return;
            }
            // "name N" clicks the N-th shown widget of that name (a message box's row), a bare name the first; a line whose
            // argument is no index of a shown one, or that names a hidden or disabled button, sends nothing.
            if (words.Length > 2 || !int.TryParse(words.Length == 2 ? words[1] : "0", out value) || value < 0 || Press(words[0], value))
                return;
            var button = Resources.FindObjectsOfTypeAll<ButtonControl>().Where(b => b.dataName == words[0] && b.isActiveAndEnabled).ElementAtOrDefault(value);
            if (button != null && button.interactable)
                DalriVex.FlatArmy.Main.Send(words[0], button);
        }

        // The first scene: Main with its billing and promo objects, kept across scenes; each scene the game loads then gets
        // its main camera with the audio listener and the objects it holds (1 registration, 2 hangar, 3 combat).
        public static DalriVex.FlatArmy.Main Start()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<AudioListener>();
                Device.Scene(scene.buildIndex);
                if (scene.buildIndex == 1)
                    RegisterWindowScene();
                if (scene.buildIndex == 2)
                {
                    CraftAndPerkScene();
                    HangarScene();
                    OptionsScene.Create();
                }
                if (scene.buildIndex == 3)
                    CombatScene();
                SquadScene.Create(scene.buildIndex);
            };
            var main = new GameObject("Main").AddComponent<DalriVex.FlatArmy.Main>();
            Child(new GameObject("SGCenter"), main).AddComponent<DalriVex.Center.SGIAP>().gameObject.AddComponent<DalriVex.Center.SGPromo>();
            return main;
        }

        // The registration scene's window: the nickname field and the register button, shown while the game's show_register_window is on.
        public static RegisterWindow RegisterWindowScene()
        {
            var screen = new GameObject("registration");
            var root = new GameObject("register_window");
            root.SetActive(false); // its widgets bind once their names are set, as when the scene loads
            var window = root.AddComponent<RegisterWindow>();
            window.progressBar = Child(new GameObject("progress"), window).AddComponent<UnityEngine.UI.Image>();
            window.nickname = Child(new GameObject("nickname"), window).AddComponent<UnityEngine.UI.InputField>().gameObject.AddComponent<InputFieldControl>();
            window.nickname.dataName = "nick_name_to_register";
            window.registerButton = Child(new GameObject("register"), window).AddComponent<ButtonControl>();
            window.registerButton.dataName = "register";
            root.SetActive(true);
            // Its part is made last, so that its widgets start before it hides them.
            root.transform.SetParent(Part(screen.transform, "show_register_window", shown => Equals(shown, true)).transform, false);
            // The window that asks for the new version (LoadFailedState), with its update button.
            Part(new GameObject("wrong_client_version_window").transform, "wrong_client_version_window_state", shown => Equals(shown, true), "update_button");
            return window;
        }

        // "name N" clicks the N-th shown UI button, toggle or slider of that name (a perk card, a craft card; a bare name the first), if
        // interactable: a toggle of a group turns on, another flips, a slider is dragged to its end and let go. A name's spaces are typed
        // as '_' (a shop item "100 gold" is "100_gold 0"). True where the scene has a widget of that name, shown or not.
        public static bool Press(string name, int index)
        {
            var all = Resources.FindObjectsOfTypeAll<UnityEngine.UI.Selectable>().Where(s => Typed(s.name) == name && !(s is ButtonControl)).ToList();
            var target = all.Where(s => s.isActiveAndEnabled).ElementAtOrDefault(index);
            if (target == null || !target.interactable)
                return all.Count > 0;
            if (target is UnityEngine.UI.Button)
                ((UnityEngine.UI.Button)target).onClick.Invoke();
            var toggle = target as UnityEngine.UI.Toggle;
            if (toggle != null)
                toggle.isOn = toggle.group != null || !toggle.isOn;
            var slider = target as UnityEngine.UI.Slider;
            if (slider != null)
            {
                slider.value = 1;
                slider.value = 0;
            }
            return true;
        }

        // The hangar scene's craft and perk panels; their cards' toggles and buttons are named "craft_card" and "perk". The cards and
        // the buttons are on a part that only the panel's own screen shows.
        public static void CraftAndPerkScene()
        {
            var craft = new GameObject("craft_panel").AddComponent<CraftControl>();
            var part = Part(craft, PanelEnum.Craft, CraftControl.CraftButton);
            craft.cardPrefab = Child(Fill(new GameObject("craft_card").AddComponent<CraftListCard>()).gameObject, part.transform);
            craft.cardPrefab.GetComponent<CraftListCard>().toggle.name = "craft_card";
            craft.cardPrefab.GetComponent<CraftListCard>().toggle.group = craft.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            craft.partCardPrefab = Child(Fill(new GameObject("part_card").AddComponent<CraftPartCard>()).gameObject, part.transform);
            craft.weaponIcons = craft.armorIcons = Enumerable.Range(0, 3).Select(i => Blank()).ToArray();
            Fill(craft);

            // A perk card: inactive until its fields are set, with its "content" child and a level bar holding its fill image.
            var card = new GameObject("perk_card");
            card.SetActive(false);
            card.AddComponent<RectTransform>();
            Child(new GameObject("content"), card.transform);
            var bar = Child(new GameObject("bar"), card.transform);
            Child(new GameObject("fill").AddComponent<UnityEngine.UI.Image>().gameObject, bar.transform);
            var perk = Fill(card.AddComponent<PerkCard>(), "barPrefab", bar);
            ((Component)typeof(PerkCard).GetField("button", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(perk)).name = "perk";
            card.SetActive(true);
            var perks = Fill(new GameObject("perks_panel").AddComponent<PerkControl>(), "perkPrefab", perk);
            Child(card, Part(perks, PanelEnum.Perks, "apply_perks", "revert_perks", "reset_perks").transform);
        }

        // A hangar panel's part that the panel's screen shows (while the game's "panel" names it), with its buttons of those names;
        // the panel's control stays on in the whole hangar, as its bindings do.
        internal static GameObject Part(Component panel, PanelEnum screen, params string[] buttons)
        {
            return Part(panel, "panel", value => value != null && Convert.ToInt32(value) == (int)screen, buttons);
        }

        // A part shown while the game's field passes the test, with its buttons of those names.
        internal static GameObject Part(Component owner, string field, Func<object, bool> shows, params string[] buttons)
        {
            var part = Child(new GameObject("content"), owner);
            part.SetActive(false); // its buttons bind once their names are set
            Buttons(part, buttons);
            var content = owner.gameObject.AddComponent<PanelContent>();
            content.field = field;
            content.shows = shows;
            content.content = part;
            part.SetActive(true); // until the first frame: the control's Start builds its cards there
            return part;
        }

        // The scene's buttons of those names (ButtonControls: a click sends the name) on an inactive parent.
        internal static void Buttons(GameObject parent, params string[] names)
        {
            foreach (var name in names)
                Child(new GameObject(name), parent.transform).AddComponent<ButtonControl>().dataName = name;
        }

        // The hangar scene's panels: the top bar, the main screen and the burger menu, the missions, the armory's item info and model,
        // the shop with its item popup, the free chest, the reward window.
        public static void HangarScene()
        {
            var scene = new GameObject("hangar_panels");
            scene.SetActive(false); // their Awake runs once the fields are set, as when the scene loads
            // The top bar's back (or burger) button and currencies, on every panel; the main screen's buttons; the burger menu's.
            Buttons(Child(new GameObject("top_bar"), scene.transform), "back", "currency_gold", "currency_tags");
            Part(Child(new GameObject("main_screen"), scene.transform).transform, PanelEnum.MainScreen, "battle", "armory", "craft", "shop", "free_chest_button");
            Part(Child(new GameObject("main_menu"), scene.transform).transform, "main_menu", open => Equals(open, true), "mission");
            var info = Fill(Child(new GameObject("equip_item_info"), scene.transform).AddComponent<EquipItemInfoControl>());
            Fill(info.rowInfo);
            // The item info's buttons, on the armory's screen while an item is picked; the upgrade button while it is below its maximum.
            var picked = Part(Part(info, PanelEnum.Armory).transform, "current_selected_item", item => item != null, "salvage_item", "equip_item_info");
            Part(picked.transform, "maximum_upgrade_button_state", max => !Equals(max, true), "upgrade_item");
            var model = Child(new GameObject("CharacterModel"), scene.transform);
            Child(new GameObject("base"), Child(new GameObject("pedestal"), model.transform).transform);
            model.AddComponent(typeof(DalriVex.FlatArmy.Main).Assembly.GetType("DalriVex.FlatArmy.CharacterModelController"));

            var shop = Child(new GameObject("shop"), scene.transform).AddComponent<ShopControl>();
            // The item window, shown while the game's show_popup_window_state is on, with its buy and close buttons.
            var popup = Fill(Child(new GameObject("popup_shop_window"), shop).AddComponent<PopupShopWindow>());
            popup.gameObject.AddComponent<UIControl>().dataName = "show_popup_window_state";
            Buttons(popup.gameObject, "buy_item", "popup_close");
            // The shop's tabs, items and item window (made first, it starts as the scene loads) are on a part that only the shop's screen shows.
            var goods = Part(shop, PanelEnum.Shop);
            popup.transform.SetParent(goods.transform, false);
            shop.itemPrefab = Fill(Child(new GameObject("shop_item"), goods.transform).AddComponent<UnityEngine.UI.Button>().gameObject.AddComponent<ShopListItem>());
            shop.tabPrefab = Fill(Child(new GameObject("tab"), goods.transform).AddComponent<TabInfo>());
            // The tabs' toggles ("shop_open_tab N" the N-th) are one group: one turned on turns the others off.
            shop.tabPrefab.Toggle.name = "shop_open_tab";
            shop.tabPrefab.Toggle.group = shop.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            Fill(shop);

            // The free chest panel: its chest is shown while the game's panel is the free chest.
            var chest = Child(new GameObject("free_chest"), scene.transform).AddComponent<FreeChestControl>();
            chest.chest = Child(new GameObject("chest"), chest).AddComponent<Animator>().gameObject.AddComponent<UnityEngine.UI.Button>();
            chest.itemCardPrefab = Card("item_card", chest);
            chest.currencyCardPrefab = Card("currency_card", chest);
            Fill(chest);
            chest.chest.transform.SetParent(Part(chest, PanelEnum.FreeChest, "free_chest_bg_button").transform, false);

            var reward = Child(new GameObject("reward_window"), scene.transform).AddComponent<Canvas>().gameObject.AddComponent<RewardWindow>();
            Fill(Fill(Child(new GameObject("common"), reward).AddComponent<RewardWindowInfo>()).itemInfo);
            var beauty = Fill(Child(new GameObject("beauty"), reward).AddComponent<BeautyRewardWindowInfo>());
            Fill(beauty.itemInfo);
            beauty.effects = new System.Collections.Generic.List<GameObject> { Child(new GameObject("effect"), beauty) };

            // The missions panel: the play button, the game type and map selectors' arrows ("mission_gametype_next",
            // "current_selected_map_prev"), the room-name field with its join button, and on the Friends tab the Facebook login.
            // The selectors pick from the scene's start, as the game's play reads them.
            var missions = Part(Child(new GameObject("missions"), scene.transform).transform, PanelEnum.Missions, "play",
                "mission_gametype_next", "mission_gametype_prev", "current_selected_map_next", "current_selected_map_prev");
            foreach (var name in new[] { "mission_gametype", "current_selected_map" })
            {
                var selector = Child(new GameObject(name), scene.transform).AddComponent<ListItemSelector>();
                selector.dataName = name;
                selector.label = Child(new GameObject("label"), missions.transform).AddComponent<UnityEngine.UI.Text>();
            }
            var room = Child(new GameObject("room_name"), missions.transform).AddComponent<UnityEngine.UI.InputField>();
            var join = Child(new GameObject("join_custom_room"), missions.transform).AddComponent<UnityEngine.UI.Button>();
            join.onClick.AddListener(() => DalriVex.FlatArmy.Main.Send("join_custom_room", join, room.text));
            Part(missions.transform, "selected_online_status", mode => mode != null && Convert.ToInt32(mode) == (int)CombatModeEnum.Friends, "facebook_in_friends_btn");
            scene.SetActive(true);
        }

        // A reward card prefab (inactive: instantiated when shown).
        static GameObject Card(string name, Component parent)
        {
            var card = Child(new GameObject(name), parent);
            card.SetActive(false);
            card.AddComponent<CanvasGroup>();
            Fill(card.AddComponent<RewardCard>());
            return card;
        }

        // An object's name as a line types it: spaces as '_', a copy's "(Clone)" dropped.
        static string Typed(string name)
        {
            return name.Replace(' ', '_').Replace("(Clone)", "");
        }

        // Where the shown objects of that name or component type are; "LocalPlayer" is the local player's avatar.
        static string Where(string name)
        {
            var client = DalriVex.FlatArmy.Main.Instance.PhotonClient;
            var local = name == "LocalPlayer" && client != null && client.LocalPlayer != null ? client.LocalPlayer.GameObject : null;
            var shown = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g == local || Typed(g.name) == name || g.GetComponents<Component>().Any(c => c.GetType().Name == name)).ToList();
            return shown.Count == 0 ? null : "shown at " + string.Join(", ", shown.Select(g => g.transform.position));
        }

        static string Show(object value)
        {
            if (value is WeaponItem)
                return ((WeaponItem)value).StuffWeapon.Key; // a picked weapon by its key
            if (value is GameTypeInfo)
                return ((GameTypeInfo)value).Type.ToString();
            if (value is Map)
                return ((Map)value).Key;
            if (!(value is System.Collections.IEnumerable) || value is string)
                return Convert.ToString(value);
            return "[" + string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(o => o is AccountInfo ? ((AccountInfo)o).Place + ". " + ((AccountInfo)o).Nickname : Convert.ToString(o))) + "]";
        }

        // Missing art: a blank picture.
        internal static Sprite Blank()
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        }

        internal static GameObject Child(GameObject child, Component parent)
        {
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // Sets each empty serialized field of an engine component or object type to a blank child holding one.
        internal static T Fill<T>(T owner, string name = null, object value = null) where T : Component
        {
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.Name == name)
                    f.SetValue(owner, value);
                if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.GetValue(owner) != null)
                    continue;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(owner, Child(new GameObject(f.Name), owner));
                else if (typeof(Component).IsAssignableFrom(f.FieldType))
                    f.SetValue(owner, Child(new GameObject(f.Name), owner).AddComponent(f.FieldType));
            }
            return owner;
        }

        // What InGameInputControl's touch sticks would set: a push to x y, or a release (a flick fires on release);
        // a stick the game hides or disables takes no touch.
        static void Stick(string[] words)
        {
            var type = (StickerType)Enum.Parse(typeof(StickerType), words[1]);
            if (!StickWidget.Shown(type))
                return;
            bool push = words.Length > 3;
            // A touch pushes a stick at most to its rim (length 1), as StickerButtonControl keeps it.
            var dir = push ? Vector2.ClampMagnitude(new Vector2(float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture)), 1) : InGameInputControl.Instance.Vectors[type];
            // The stick's guide lets only its way through: rightward for the forward grenade guide, downward for the down moving guide.
            var guide = DalriVex.FlatArmy.Main.Instance.Data.Get<GuideDirectionEnum>(StickerButtonControl.GetGuideDataname(type), GuideDirectionEnum.None);
            if (type == StickerType.Grenade && guide == GuideDirectionEnum.Forward)
                dir = new Vector2(Mathf.Max(dir.x, 0), 0);
            if (type == StickerType.Moving && guide == GuideDirectionEnum.Down)
                dir = new Vector2(0, Mathf.Min(dir.y, 0));
            InGameInputControl.Instance.SetStick(type, dir, push);
        }

        // The combat scene's camera, sticks, HUD and end-of-game windows: the stats and the rewards, whose chests' buttons are named "chest".
        public static void CombatScene()
        {
            new GameObject("Camera").AddComponent<CombatCamera>();
            // A new scene's sticks start let go: the finger that pushed one left it to tap the leave box.
            foreach (StickerType type in Enum.GetValues(typeof(StickerType)))
            {
                InGameInputControl.Instance.SetStick(type, Vector2.zero, false);
                if (type != StickerType.None)
                    new GameObject("stick_" + type).AddComponent<StickWidget>().type = type;
            }
            var windows = new GameObject("windows");
            windows.SetActive(false); // their buttons bind once their names are set, as when the scene loads
            var stats = Fill(Child(new GameObject("end_game_stats"), windows.transform).AddComponent<EndGameStatsWindow>());
            Fill(stats.playerCard.AddComponent<EndGamePlayerCard>());
            Part(stats, "show_end_game_stats", shown => Equals(shown, true), "get_reward_button", "stats_exit_button");
            var rewards = Fill(Child(new GameObject("rewards_window"), windows.transform).AddComponent<RewardsWindow>());
            Part(rewards, "show_rewards", shown => Equals(shown, true), "reward_exit_button");
            rewards.chestPrefab.name = "chest";
            rewards.chestPrefab.AddComponent<UnityEngine.UI.Button>().gameObject.AddComponent<Animator>();
            rewards.keysLeft.dataName = "keys_left_state";
            rewards.moreKeys.dataName = "more_keys_state";
            rewards.watchVideoButton.dataName = "key_for_ads";
            rewards.buyKeyButton.dataName = "key_for_gold";
            // The video and gold buttons belong to the "more keys" part, shown once the keys are spent.
            foreach (var part in new Component[] { rewards.watchVideoButton, rewards.buyKeyButton, rewards.orLabel.transform })
                part.transform.SetParent(rewards.moreKeys.transform, false);
            foreach (var card in new[] { rewards.currencyCardPrefab, rewards.itemCardPrefab })
                Fill(card.AddComponent<RewardCard>()).gameObject.AddComponent<CanvasGroup>();
            // The templates the windows copy are hidden.
            foreach (var template in new[] { stats.playerCard, rewards.keyPrefab, rewards.currencyCardPrefab, rewards.itemCardPrefab })
                template.SetActive(false);
            windows.SetActive(true);

            // The HUD: the round's timer, the kill banners (a picture per streak and per event) and the killer's info; its buttons
            // (the leave box, the leaderboard's) until the end-of-game windows show with the top panel.
            var hud = new GameObject("hud");
            hud.SetActive(false);
            Part(hud.transform, "show_top_panel", shown => !Equals(shown, true), "open_exit_window",
                "open_leaderboard_full", "open_leaderboard_partial", "change_leader_board");
            Fill(Child(new GameObject("timer"), hud.transform).AddComponent<GameTimer>());
            var banner = Fill(Child(new GameObject("kill_banner"), hud.transform).AddComponent<KillBannerControl>());
            var picture = Blank();
            banner.killStreakEvents = Enumerable.Range(1, 9).Select(i => new KillBannerControl.EventInfo { image = picture, size = 100 }).ToList();
            banner.specialEvents = Enum.GetValues(typeof(KillBannerControl.CombatEventEnum)).Cast<KillBannerControl.CombatEventEnum>()
                .Select(t => new KillBannerControl.EventInfo { type = t, image = picture, size = 100 }).ToList();
            Fill(Child(new GameObject("killer_info"), hud.transform).AddComponent<CanvasGroup>().gameObject.AddComponent<KillerInfoController>());
            // The Conquest panel: the teams' scores and a mark per flag, shown while the game's conquest_panel_state is on.
            var conquest = Fill(Child(new GameObject("conquest_panel"), hud.transform).AddComponent<ConquestManager>());
            conquest.marks = Enumerable.Range(0, 3).Select(i => Child(new GameObject("mark"), conquest.content.transform).AddComponent<UnityEngine.UI.Image>()).ToArray();
            hud.SetActive(true);

            // The death screen's weapon list (its two tabs, guns and melee); each row's button is named by the weapon's key ("rifle1 0"), the tabs "toggleMain 0" and "toggleSecondary 0".
            var list = new GameObject("weapon_list").AddComponent<RectTransform>().gameObject.AddComponent<WeaponSelectControl>();
            var row = Child(new GameObject("weapon_row"), list).AddComponent<UnityEngine.UI.Button>().gameObject;
            Child(new GameObject("card"), row.transform);
            var rowButton = Fill(row.AddComponent<EquipListButton>(), "bg", new System.Collections.Generic.List<UnityEngine.UI.Image> { row.AddComponent<UnityEngine.UI.Image>() });
            Fill(list, "prefab", rowButton);
            // The tabs are on the list's part that weapon_select_panel_state shows (the death screen), as its rows are.
            var tabs = Child(new GameObject("tabs"), list);
            foreach (var tab in new[] { "toggleMain", "toggleSecondary", "separator" })
                list.transform.Find(tab).SetParent(tabs.transform, false);
            tabs.AddComponent<UIControl>().dataName = "weapon_select_panel_state";
            // The tabs are one group: one turned on turns the other off; the guns' tab is on at the start.
            var group = tabs.AddComponent<UnityEngine.UI.ToggleGroup>();
            foreach (var toggle in tabs.GetComponentsInChildren<UnityEngine.UI.Toggle>())
                toggle.group = group;
            tabs.transform.Find("toggleMain").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            // The respawn button, on the death screen.
            Part(list, "weapon_select_panel_state", shown => Equals(shown, true), "respawn_btn");
            // The death screen is under the end-of-game windows, which show with the top panel; its part is made last, so that the list starts first.
            list.transform.SetParent(Part(new GameObject("death_screen").transform, "show_top_panel", shown => !Equals(shown, true)).transform, false);
        }
    }
}
