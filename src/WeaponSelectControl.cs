/*
 * Builds a weapon list from the armory, split into a gun tab and a melee tab, and keeps it in step
 * with the weapon_select_panel_state model field. Start clones one button per weapon from a hidden
 * prefab, wires the two toggles to switch tabs and binds the "celect_weapon" event, which equips
 * the weapon passed as its first argument. Each tab switch hides the other tab's buttons, reorders
 * the shown ones and resets the scroll position. Start must set rect, elementHeight and both
 * dictionaries before SetupScroll or OnChangeState run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
    public class WeaponSelectControl : BaseBindableBehaviour
    {
        [SerializeField]
        EquipListButton prefab;
        [SerializeField]
        Toggle toggleMain;
        [SerializeField]
        Toggle toggleSecondary;
        [SerializeField]
        GameObject separator;

        RectTransform rect;

        float spacing = 20;
        float elementHeight;

        void Start()
        {
            rect = transform as RectTransform;
            // Row height is read from the prefab before it is hidden. Every row then takes this
            // height plus spacing.
            elementHeight = (prefab.transform as RectTransform).rect.height;
            prefab.gameObject.SetActive(false);

            BindChangeField("weapon_select_panel_state", OnChangeState);
            BindEvent("celect_weapon", OnWeaponChange);

            // Weapons init.
            var dataPairs = LoadWeapons();
            // Any weapon whose damage type is not Melee goes to guns.
            guns = dataPairs.Where(o => o.Key.StuffWeapon.DamageType != DamageTypeEnum.Melee)
                .ToDictionary(k => k.Key, v => v.Value);
            melees = dataPairs.Where(o => o.Key.StuffWeapon.DamageType == DamageTypeEnum.Melee)
                .ToDictionary(k => k.Key, v => v.Value);

            toggleMain.onValueChanged.AddListener(o =>
            {
                // Either toggle shows the separator only while the gun tab is selected.
                separator.SetActive(o);
                SetupScroll(o);
            });
            toggleSecondary.onValueChanged.AddListener(o =>
            {
                separator.SetActive(!o);
                SetupScroll(!o);
            });
            SetupScroll(true);

            Main.Send("update_character_model", this);

            OnChangeState();
        }

        Dictionary<WeaponItem, EquipListButton> guns;
        Dictionary<WeaponItem, EquipListButton> melees;

        bool currentTab;

        Dictionary<WeaponItem, EquipListButton> LoadWeapons()
        {
            var datas = CharacterData.Instance.ArmoryInfo.Weapons;
            var types = Helper.GetWeaponTypes();
            // Only weapons whose damage type is in Helper.GetWeaponTypes get a button. Add throws
            // if the same item appears twice.
            var items = datas.Where(g => types.Contains(g.StuffWeapon.DamageType)).ToList();

            var pairs = new Dictionary<WeaponItem, EquipListButton>();
            foreach (var item in items)
            {
                pairs.Add(item, LoadWeaponButton(item));
            }

            return pairs;
        }

        void SetupScroll(bool isPrimary)
        {
            currentTab = isPrimary;
            melees.Values.ToList().ForEach(i => i.gameObject.SetActive(!isPrimary));
            guns.Values.ToList().ForEach(i => i.gameObject.SetActive(isPrimary));

            if (isPrimary)
            {
                SortWeaponsHelper(guns);
            }
            else
            {
                SortWeaponsHelper(melees);
            }

            // Set to zero.
            rect.anchoredPosition = Vector2.zero;
        }

        void SortWeaponsHelper(Dictionary<WeaponItem, EquipListButton> pairs)
        {
            // Selecte priority
            var usedIds = CharacterData.Instance.ArmoryInfo.WeaponPrefs.UsedWeaponIds;
            var equipIds = CharacterData.Instance.ArmoryInfo.TopWeapons() ;

            // Get new list
            var newSortList = new List<EquipListButton>();
            foreach (var item in usedIds)
            {
                // On a dictionary, FirstOrDefault returns a default pair with a null Value when no
                // key matches, so unknown ids are skipped.
                var pair = pairs.FirstOrDefault(o => o.Key.UniqueId == item);
                if (pair.Value != null)
                {
                    newSortList.Add(pair.Value);
                }
            }
            foreach (var item in equipIds)
            {
                if (pairs.ContainsKey(item))
                    newSortList.AddNewOnly(pairs[item]);
            }
            foreach (var i in pairs.OrderByDescending(o => o.Key.DPS))
            {
                newSortList.AddNewOnly(i.Value);
            }

            // Five rows of height 100 with spacing 20 give a content height of 600. The rows are
            // placed at y = -20, -140, -260 and so on.
            var contentHeight = newSortList.Count * (elementHeight + spacing);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);

            // Sort
            var offset = spacing;
            foreach (var i in newSortList)
            {
                i.RectTransform.anchoredPosition = -Vector2.up * offset;
                offset += elementHeight + spacing;
            }
        }

        EquipListButton LoadWeaponButton(WeaponItem item)
        {
            var result = prefab.Clone(item.StuffWeapon.Key) as EquipListButton;
            result.Icon.sprite = item.Icon;
            result.mainValue.text = item.DPS.ToString("0");
            // Upgrade bars are scaled against five levels, so 3 upgrades fill 0.6.
            result.upgradeBar.fillAmount = item.Upgrades / 5.0f;
            result.level.text = item.Level.ToString();
            result.typeIcon.sprite = item.MeshIcon;

            result.bg.ForEach(o => o.color = Helper.GetRarityColor(item.StuffWeapon.Rarity));
            result.upgradeBg.fillAmount = item.MaximumUpgrades / 5.0f;
            result.upgradeBar.fillAmount = item.Upgrades / 5.0f;

            result.AddAction("current_selected_item", item);

            // A per-item local is captured so that each delegate checks whether its own item is
            // equipped.
            var currentItem = item;
            result.AddSelectionDelegate("update_character_model",
                () =>
                {
                    return CharacterData.Instance.ArmoryInfo.IsEquipedItem(currentItem);
                }, null);

            result.gameObject.SetActive(false);

            return result;
        }

        void OnWeaponChange(ZEventArgs args)
        {
            // The first event argument must be a WeaponItem. Any other type makes the cast throw.
            var weapon = (WeaponItem)args.Args[0];
            CharacterData.Instance.ArmoryInfo.EquipWeapon(weapon);
        }

        void OnChangeState()
        {
            // Closing the panel hides every button. Opening it restores the last selected tab,
            // which is the gun tab after Start.
            var state = Model.GetBool("weapon_select_panel_state");
            if (!state)
            {
                melees.Values.ToList().ForEach(i => i.gameObject.SetActive(false));
                guns.Values.ToList().ForEach(i => i.gameObject.SetActive(false));
            }
            else
            {
                SetupScroll(currentTab);
            }
        }
    }
}
