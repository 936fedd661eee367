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
    // typed on standard input into a UI button press: Main.Send(name, null, args...).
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
                    // "? name..." prints those Data fields (what the scene's widgets show), or "shown" for a shown object of that name.
                    if (words[0] == "?")
                    {
                        foreach (var name in words.Skip(1))
                            Debug.Log("? " + name + " = " + Show(DalriVex.FlatArmy.Main.Instance.Data.Get(name) ?? (UnityEngine.Object.FindObjectsOfType<GameObject>().Any(g => g.name == name) ? "shown" : null)));
                        continue;
                    }
                    // "set name N" is a scene widget storing a number: "set selected_online_status 1" is the hangar's offline tab.
                    if (words[0] == "set" && words.Length == 3)
                    {
                        DalriVex.FlatArmy.Main.Instance.Data.Set(words[1], int.Parse(words[2]));
                        continue;
                    }
                    // "item weapons N" / "item armors N" is a click on the armory list's button of the N-th owned item, as its AddAction does.
                    if (words[0] == "item" && words.Length == 3)
                    {
                        var armory = CharacterData.Instance.ArmoryInfo;
                        object item = words[1] == "armors" ? (object)armory.Armors[int.Parse(words[2])] : armory.Weapons[int.Parse(words[2])];
                        DalriVex.FlatArmy.Main.Instance.Data.Set("current_selected_item", item);
                        DalriVex.FlatArmy.Main.Send("current_selected_item", null, item);
                        continue;
                    }
                    // "stick Moving 1 0" pushes a touch stick (Moving, Shooting, Grenade, Melee) to x y; "stick Moving" lets it go.
                    if (words[0] == "stick" && words.Length > 1)
                    {
                        Stick(words);
                        continue;
                    }
                    if (Device.Type(words))
                        continue; // a touch, a pause, a push (host/Device.cs)
                    // "field text..." types the text into the shown input field of that name.
                    var field = UnityEngine.Object.FindObjectsOfType<InputFieldControl>().FirstOrDefault(f => f.dataName == words[0]);
                    if (field != null)
                    {
                        field.InputFieldConponent.text = line.Trim().Substring(words[0].Length).Trim();
                        continue;
                    }
                    // "label text" types into the options' debug input of that label (spaces typed as '_': "max_elo 900").
                    var debugInput = UnityEngine.Object.FindObjectsOfType<CustomInputField>().FirstOrDefault(f => f.isActiveAndEnabled && f.LabelText.text.Replace(' ', '_') == words[0]);
                    if (debugInput != null)
                    {
                        debugInput.Input.text = line.Trim().Substring(words[0].Length).Trim();
                        continue;
                    }
                    object[] arguments = words.Skip(1).Select(w => { int i; return int.TryParse(w, out i) ? (object)i : w; }).ToArray();
                    try
                    {
                        if (arguments.Length == 1 && arguments[0] is int && Press(words[0], (int)arguments[0]))
                            continue;
                        // "name N" with N-th shown button of that name (a message box's row) is a click on that button.
                        var button = arguments.Length == 1 && arguments[0] is int ? UnityEngine.Object.FindObjectsOfType<ButtonControl>()
                            .Where(b => b.dataName == words[0] && b.isActiveAndEnabled).ElementAtOrDefault((int)arguments[0]) : null;
                        if (button != null && !button.interactable)
                            continue; // a disabled button sends nothing
                        if (Equals(DalriVex.FlatArmy.Main.Instance.Data.Get(ButtonControl.GetEnabledKey(words[0])), false))
                            continue; // nor one the game greys out (respawn_btn before its countdown ends)
                        DalriVex.FlatArmy.Main.Send(words[0], button, button != null ? new object[0] : arguments);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
                EngineLoop.RunFrame(frame);
                Thread.Sleep((int)(frame * 1000));
            }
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
            };
            var main = new GameObject("Main").AddComponent<DalriVex.FlatArmy.Main>();
            Child(new GameObject("SGCenter"), main).AddComponent<DalriVex.Center.SGIAP>().gameObject.AddComponent<DalriVex.Center.SGPromo>();
            return main;
        }

        // The registration scene's window: the nickname field and the register button.
        public static RegisterWindow RegisterWindowScene()
        {
            var window = new GameObject("register_window").AddComponent<RegisterWindow>();
            window.progressBar = new GameObject("progress").AddComponent<UnityEngine.UI.Image>();
            window.nickname = new GameObject("nickname").AddComponent<UnityEngine.UI.InputField>().gameObject.AddComponent<InputFieldControl>();
            window.nickname.dataName = "nick_name_to_register";
            window.registerButton = new GameObject("register").AddComponent<ButtonControl>();
            window.registerButton.dataName = "register";
            return window;
        }

        // "name N" clicks the N-th shown UI button or toggle of that name (a perk card, a craft card), if interactable;
        // a name's spaces are typed as '_' (a shop item "100 gold" is "100_gold 0").
        public static bool Press(string name, int index)
        {
            var target = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Selectable>().Where(s => s.name.Replace(' ', '_').Replace("(Clone)", "") == name && !(s is ButtonControl)).ElementAtOrDefault(index);
            if (target is UnityEngine.UI.Button && target.interactable)
                ((UnityEngine.UI.Button)target).onClick.Invoke();
            if (target is UnityEngine.UI.Toggle && target.interactable)
                ((UnityEngine.UI.Toggle)target).isOn = true;
            return target != null;
        }

        // The hangar scene's craft and perk panels; their cards' toggles and buttons are named "craft_card" and "perk".
        public static void CraftAndPerkScene()
        {
            var craft = new GameObject("craft_panel").AddComponent<CraftControl>();
            craft.cardPrefab = Child(Fill(new GameObject("craft_card").AddComponent<CraftListCard>()).gameObject, craft);
            craft.cardPrefab.GetComponent<CraftListCard>().toggle.name = "craft_card";
            craft.partCardPrefab = Child(Fill(new GameObject("part_card").AddComponent<CraftPartCard>()).gameObject, craft);
            craft.weaponIcons = craft.armorIcons = Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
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
            Child(card, perks);
        }

        // The hangar scene's panels: the armory's item info and model, the shop with its item popup, the free chest, the reward window.
        public static void HangarScene()
        {
            var scene = new GameObject("hangar_panels");
            scene.SetActive(false); // their Awake runs once the fields are set, as when the scene loads
            Fill(Fill(Child(new GameObject("equip_item_info"), scene.transform).AddComponent<EquipItemInfoControl>()).rowInfo);
            var model = Child(new GameObject("CharacterModel"), scene.transform);
            Child(new GameObject("base"), Child(new GameObject("pedestal"), model.transform).transform);
            model.AddComponent(typeof(DalriVex.FlatArmy.Main).Assembly.GetType("DalriVex.FlatArmy.CharacterModelController"));

            var shop = Child(new GameObject("shop"), scene.transform).AddComponent<ShopControl>();
            shop.itemPrefab = Fill(Child(new GameObject("shop_item"), shop).AddComponent<UnityEngine.UI.Button>().gameObject.AddComponent<ShopListItem>());
            shop.tabPrefab = Fill(Child(new GameObject("tab"), shop).AddComponent<TabInfo>());
            Fill(shop);
            Fill(Child(new GameObject("popup_shop_window"), scene.transform).AddComponent<PopupShopWindow>());

            var chest = Child(new GameObject("free_chest"), scene.transform).AddComponent<FreeChestControl>();
            chest.chest = Child(new GameObject("chest"), chest).AddComponent<Animator>().gameObject.AddComponent<UnityEngine.UI.Button>();
            chest.itemCardPrefab = Card("item_card", chest);
            chest.currencyCardPrefab = Card("currency_card", chest);
            Fill(chest);

            var reward = Child(new GameObject("reward_window"), scene.transform).AddComponent<Canvas>().gameObject.AddComponent<RewardWindow>();
            Fill(Fill(Child(new GameObject("common"), reward).AddComponent<RewardWindowInfo>()).itemInfo);
            var beauty = Fill(Child(new GameObject("beauty"), reward).AddComponent<BeautyRewardWindowInfo>());
            Fill(beauty.itemInfo);
            beauty.effects = new System.Collections.Generic.List<GameObject> { Child(new GameObject("effect"), beauty) };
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

        static string Show(object value)
        {
            if (value is WeaponItem)
                return ((WeaponItem)value).StuffWeapon.Key; // a picked weapon by its key
            if (!(value is System.Collections.IEnumerable) || value is string)
                return Convert.ToString(value);
            return "[" + string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(o => o is AccountInfo ? ((AccountInfo)o).Place + ". " + ((AccountInfo)o).Nickname : Convert.ToString(o))) + "]";
        }

        static GameObject Child(GameObject child, Component parent)
        {
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // Sets each empty serialized field of an engine component or object type to a blank child holding one.
        static T Fill<T>(T owner, string name = null, object value = null) where T : Component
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

        // What InGameInputControl's touch sticks would set: a push to x y, or a release (a flick fires on release).
        static void Stick(string[] words)
        {
            var type = (StickerType)Enum.Parse(typeof(StickerType), words[1]);
            bool push = words.Length > 3;
            var dir = push ? new Vector2(float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture)) : InGameInputControl.Instance.Vectors[type];
            InGameInputControl.Instance.SetStick(type, dir, push);
        }

        // The combat scene's camera, HUD and end-of-game windows: the stats and the rewards, whose chests' buttons are named "chest".
        public static void CombatScene()
        {
            new GameObject("Camera").AddComponent<CombatCamera>();
            var stats = Fill(new GameObject("end_game_stats").AddComponent<EndGameStatsWindow>());
            Fill(stats.playerCard.AddComponent<EndGamePlayerCard>());
            var rewards = Fill(new GameObject("rewards_window").AddComponent<RewardsWindow>());
            rewards.chestPrefab.name = "chest";
            rewards.chestPrefab.AddComponent<UnityEngine.UI.Button>().gameObject.AddComponent<Animator>();
            rewards.keysLeft.dataName = "keys_left_state";
            rewards.moreKeys.dataName = "more_keys_state";
            rewards.watchVideoButton.dataName = "key_for_ads";
            rewards.buyKeyButton.dataName = "key_for_gold";
            foreach (var card in new[] { rewards.currencyCardPrefab, rewards.itemCardPrefab })
                Fill(card.AddComponent<RewardCard>()).gameObject.AddComponent<CanvasGroup>();
            // The templates the windows copy are hidden.
            foreach (var template in new[] { stats.playerCard, rewards.keyPrefab, rewards.currencyCardPrefab, rewards.itemCardPrefab })
                template.SetActive(false);

            // The HUD: the round's timer, the kill banners (a picture per streak and per event) and the killer's info.
            var hud = new GameObject("hud");
            hud.SetActive(false);
            Fill(Child(new GameObject("timer"), hud.transform).AddComponent<GameTimer>());
            var banner = Fill(Child(new GameObject("kill_banner"), hud.transform).AddComponent<KillBannerControl>());
            var picture = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            banner.killStreakEvents = Enumerable.Range(1, 9).Select(i => new KillBannerControl.EventInfo { image = picture, size = 100 }).ToList();
            banner.specialEvents = Enum.GetValues(typeof(KillBannerControl.CombatEventEnum)).Cast<KillBannerControl.CombatEventEnum>()
                .Select(t => new KillBannerControl.EventInfo { type = t, image = picture, size = 100 }).ToList();
            Fill(Child(new GameObject("killer_info"), hud.transform).AddComponent<CanvasGroup>().gameObject.AddComponent<KillerInfoController>());
            hud.SetActive(true);

            // The death screen's weapon list (its two tabs, guns and melee); each row's button is named by the weapon's key ("rifle1 0"), the tabs "toggleMain 0" and "toggleSecondary 0".
            var list = new GameObject("weapon_list").AddComponent<RectTransform>().gameObject.AddComponent<WeaponSelectControl>();
            var row = Child(new GameObject("weapon_row"), list).AddComponent<UnityEngine.UI.Button>().gameObject;
            Child(new GameObject("card"), row.transform);
            var rowButton = Fill(row.AddComponent<EquipListButton>(), "bg", new System.Collections.Generic.List<UnityEngine.UI.Image> { row.AddComponent<UnityEngine.UI.Image>() });
            Fill(list, "prefab", rowButton);
        }
    }
}
