/*
 * Shows the item held in the current_selected_item data field, with its icon, level and name, one
 * star per upgrade and stat rows with animated bars, and handles the info, upgrade and salvage
 * buttons. currentItem caches the last shown item so a change can be detected for sounds, and so
 * stat rows are reused when the new item has the same damage type or armor slot. Upgrades and
 * salvages change character data and then send rebuild_armory, which this control also handles in
 * OnRebuildArmory. Salvaging asks first and finishes in OnMessageClosed on a yes answer.
 */
namespace DalriVex.FlatArmy
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using FSM;
    using UnityEngine;
    using UnityEngine.UI;

    public class EquipItemInfoControl : BaseBindableBehaviour
    {
        /// <summary>
        /// Stat rows keyed by dps, damage, rate_of_fire, accuracy or armor; which keys exist
        /// depends on item kind and damage type.
        /// </summary>
        private Dictionary<string, ItemStatRowInfo> rows = new Dictionary<string, ItemStatRowInfo>();
        public Image icon;
        public Text rarity;
        public GameObject upgradeStar;
        public ItemStatRowInfo rowInfo;

        private List<GameObject> stars = new List<GameObject>();
        private IArmoryItem currentItem;

        private void Awake()
        {
            // Templates stay hidden; clones are activated.
            this.rowInfo.gameObject.SetActive(false);
            this.upgradeStar.SetActive(false);
        }

        private void Start()
        {
            this.BindEvent("equip_item_info", new ActionEvent(this.OnInfoButton));
            this.BindEvent("upgrade_item", new ActionEvent(this.OnUpgradeItemButton));
            this.BindEvent("salvage_item", new ActionEvent(this.OnSalvageItemButton));
            this.BindEvent("messagebox_closed", new DZEvent(this.OnMessageClosed));
            this.BindEvent("rebuild_armory", new ActionEvent(this.OnRebuildArmory));
            this.BindChangeField("current_selected_item", new ActionEvent(this.OnNewItemEquip));
            Main.Instance.Data.Set("equip_item_info_state", false);
            this.OnRebuildArmory();
        }

        private void OnNewItemEquip()
        {
            var item = Main.Instance.Data.Get("current_selected_item") as IArmoryItem;
            // Compared before OnRebuildArmory replaces currentItem, so the sound plays only for a
            // different item.
            if (this.currentItem != item)
            {
                var weapon = item as WeaponItem;
                var armor = item as ArmorItem;
                if (weapon != null)
                {
                    if (weapon.StuffWeapon.DamageType == DamageTypeEnum.Melee)
                        EffectManager.PlayUISoundByName("meleeequip", 0.5f);
                    else
                        EffectManager.PlayUISoundByName("weaponequip", 0.5f);
                } 
                
                if (armor != null)
                {
                    EffectManager.PlayUISoundByName("buy_item", 0.5f);
                }
            }

            this.OnRebuildArmory();
        }

        private void OnRebuildArmory()
        {
            // The previous item decides whether the existing rows can be kept.
            var oldItem = this.currentItem;
            this.currentItem = Main.Instance.Data.Get("current_selected_item") as IArmoryItem;

            // With nothing selected the info panel state is turned off and the last icon, stars
            // and rows stay as they were.
            if (this.currentItem == null)
            {
                Main.Instance.Data.Set("equip_item_info_state", false);
                return;
            }

            this.icon.sprite = this.currentItem.Icon;
            // Example: level 12 gives a white [12] prefix; the item name, colored by rarity
            // through rarity.color, is appended below.
            this.rarity.text = string.Format("<color=#FFF>[{0}]</color> ", this.currentItem.Level);
            this.rarity.color = Helper.GetRarityColor(this.currentItem.Rarity);

            this.UpdateStars(this.currentItem.Upgrades);

            // At or above MaximumUpgrades the max-upgrade state is set and the price text keeps
            // its last value.
            var upgradesMoreThanMax = this.currentItem.Upgrades >= this.currentItem.MaximumUpgrades;
            Main.Instance.Data.Set("maximum_upgrade_button_state", upgradesMoreThanMax);
            if (upgradesMoreThanMax == false)
            {
                Main.Instance.Data.Set(ButtonControl.GetTextKey("upgrade_item"), this.currentItem.UpgradePrice.ToString());
            }
            Main.Instance.Data.Set(ButtonControl.GetEnabledKey("salvage_item"), this.IsCanSalvage(this.currentItem));

            if (this.currentItem is WeaponItem)
            {
                var weapon = this.currentItem as WeaponItem;
                var oldWeapon = oldItem as WeaponItem;
                
                // The same damage type means the same row keys, including accuracy only for
                // non-melee weapons, so rows are updated in place and their bars animate from the
                // old value; otherwise they are destroyed and recreated.
                if (oldWeapon != null && oldWeapon.StuffWeapon.DamageType == weapon.StuffWeapon.DamageType)
                {
                    UpdateRow(this.rows["dps"], weapon.DPS.ToString("0"), weapon.DpsModifierTotal);
                    UpdateRow(this.rows["damage"], weapon.Damage.ToString("0"), weapon.DamageModifierTotal);
                    UpdateRow(this.rows["rate_of_fire"], weapon.RateOfFire.ToString("0.00"), weapon.RateOfFireModifier);
                    if (weapon.StuffWeapon.DamageType != DamageTypeEnum.Melee)
                    {
                        // Accuracy is shown as a percentage of its own modifier, so 0.85 displays
                        // 85% with the bar at 0.85.
                        UpdateRow(this.rows["accuracy"], weapon.AccuracyModifierTotal.ToString("0%"), weapon.AccuracyModifierTotal);
                    }
                }
                else
                {
                    this.rows.ToList().ForEach(o =>
                    {
                        Object.Destroy(o.Value.gameObject);
                    });
                    this.rows.Clear();

                    this.rows.Add("dps", GetStatRow(L._("dps"), weapon.DPS.ToString("0"), weapon.DpsModifierTotal));
                    this.rows.Add("damage", GetStatRow(L._("damage"), weapon.Damage.ToString("0"), weapon.DamageModifierTotal));
                    this.rows.Add("rate_of_fire", GetStatRow(L._("rate_of_fire"), weapon.RateOfFire.ToString("0.00"), weapon.RateOfFireModifier));
                    if (weapon.StuffWeapon.DamageType != DamageTypeEnum.Melee)
                    {
                        this.rows.Add("accuracy", GetStatRow(L._("accuracy"), weapon.AccuracyModifierTotal.ToString("0%"), weapon.AccuracyModifierTotal));
                    }
                }

                this.rarity.text = this.rarity.text + weapon.DisplayName;
            }

            if (this.currentItem is ArmorItem)
            {
                var armor = this.currentItem as ArmorItem;
                var oldArmor = oldItem as ArmorItem;

                // Armor for the same slot uses the single armor row, so it is updated in place.
                if (oldArmor != null && oldArmor.StuffArmor.Slot == armor.StuffArmor.Slot)
                {
                    UpdateRow(this.rows["armor"], armor.Armor.ToString("0"), armor.ModifierTotal);
                }
                else
                {
                    this.rows.ToList().ForEach(o =>
                    {
                        Object.Destroy(o.Value.gameObject);
                    });
                    this.rows.Clear();
                    this.rows.Add("armor", GetStatRow(L._("armor"), armor.Armor.ToString("0"), armor.ModifierTotal));
                }

                this.rarity.text = this.rarity.text + armor.DisplayName;
            }
        }

        /// <summary>
        /// Only armor and weapon items are handled; any other kind throws.
        /// </summary>
        private bool IsCanSalvage(IArmoryItem item)
        {
            if (item is ArmorItem)
            {
                return this.IsCanSalvage(item as ArmorItem);
            }
            else if (item is WeaponItem)
            {
                return this.IsCanSalvage(item as WeaponItem);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// An item can be salvaged only while another owned item shares its slot: two in a slot
        /// give a count of 2 and true, one gives false.
        /// </summary>
        private bool IsCanSalvage(ArmorItem item)
        {
            return CharacterData.Instance.ArmoryInfo.Armors.Count(o => o.StuffArmor.Slot == item.StuffArmor.Slot) > 1;
        }
        private bool IsCanSalvage(WeaponItem item)
        {
            return CharacterData.Instance.ArmoryInfo.Weapons.Count(o => o.StuffWeapon.Slot == item.StuffWeapon.Slot) > 1;
        }

        /// <summary>
        /// Rebuilds the stars from scratch; zero upgrades leaves none.
        /// </summary>
        private void UpdateStars(int count)
        {
            this.stars.ForEach(o =>
            {
                Destroy(o);
            });
            this.stars.Clear();

            for (int i = 0; i < count; i++)
            {
                var star = UnityEngine.Object.Instantiate<GameObject>(this.upgradeStar);
                star.transform.SetParentClear(this.upgradeStar.transform.parent);
                star.SetActive(true);
                this.stars.Add(star);
            }
        }


        private void UpdateRow(ItemStatRowInfo row, string value, float barValue)
        {
            row.Value.text = value;
            row.SetBarValue(barValue);
        }

        /// <summary>
        /// Clones the hidden template beside it. The first SetBarValue on a new row sets the bar at
        /// once instead of animating.
        /// </summary>
        private ItemStatRowInfo GetStatRow(string label, string value, float barValue)
        {
            var row = UnityEngine.Object.Instantiate<ItemStatRowInfo>(this.rowInfo);
            row.transform.SetParentClear(this.rowInfo.transform.parent);
            this.UpdateRow(row, value, barValue);
            row.Label.text = label;
            row.gameObject.SetActive(true);
            return row;
        }

        private void OnInfoButton()
        {
            var state = Main.Instance.Data.GetBool("equip_item_info_state");
            Main.Instance.Data.Set("equip_item_info_state", !state);
        }


        private void OnUpgradeItemButton()
        {
            var item = this.currentItem;

            // The upgrade is paid in tags; with too few, only a message is shown.
            if (CharacterData.Instance.GetCurrency(CurrencyEnum.Tags) < item.UpgradePrice)
            {
                Main.Send("messagebox_show", this, MessageContent.GetWindow(
                    "isnt_enough_tags",
                    L._("isnt_enough_tags"),
                    new[] { "yes", "no" }));
            }
            else
            {
                if (item.Upgrades >= item.MaximumUpgrades)
                    throw new System.Exception("Try to upgrade item over max upgrades");

                CharacterData.Instance.ChangeCurrency(CurrencyEnum.Tags, -item.UpgradePrice);
                item.Upgrades++;
                // Pitch rises with each upgrade: after the third it is 1.1 + 3 × 0.05 = 1.25.
                EffectManager.PlayUISoundByName("powerup_tonal_01", 0.4f, 1.1f + item.Upgrades * 0.05f);
                // OnRebuildArmory of this control is bound to the same event.
                Main.Send("rebuild_armory", this);
                Main.Instance.Data.Set(ButtonControl.GetEnabledKey("salvage_item"), this.IsCanSalvage(this.currentItem));

                Center.SGAnalytics.LogEvent("Armory", "Upgrade", string.Format("{0}_{1}", item.Rarity.ToString().ToLower(), item is WeaponItem ? "weapon" : "armor"), item.Upgrades);
                CharacterData.Manager.NeedSave();
            }
        }

        /// <summary>
        /// Salvaging the last item of a slot throws. Otherwise a yes/no box with id salvage_item
        /// shows the level and rarity-colored name, and the salvage itself runs in OnMessageClosed.
        /// </summary>
        private void OnSalvageItemButton()
        {
            var item = this.currentItem;
            if (!IsCanSalvage(item))
                throw new System.Exception("Can't salvage last item in group");

            string content = L._("salvage_item_question");
            content += string.Format("\n<color=#FFF>[{0}]</color> ", this.currentItem.Level);
            content += string.Format("<color={0}>{1}</color>", Helper.ToRGBHex(Helper.GetRarityColor(this.currentItem.Rarity)), this.currentItem.DisplayName);
            EffectManager.PlayUISoundByName("barrel_crash", 0.3f);
            Main.Send("messagebox_show", this, MessageContent.GetWindowYesNo("salvage_item", content));
        }

        private void OnMessageClosed(ZEventArgs args)
        {
            if (args.Args[0].ToString() == "salvage_item")
            {
                if ((int)args.Args[1] == (int)MessageBoxResult.YES)
                {
                    // The item is read from the data field again rather than taken from
                    // currentItem.
                    var item = Main.Instance.Data.Get("current_selected_item") as IArmoryItem;
                    var reward = item.Salvage();
                    CharacterData.Instance.ArmoryInfo.RemoveItem(item);
                    CharacterData.Instance.AddRewardItem(reward);
                    Main.Send("show_reward_window", this, new List<IRewardItem> { reward });
                    Main.Send("rebuild_armory", this);

                    // The analytics value is item level minus character level, for example 15 - 12
                    // = 3.
                    Center.SGAnalytics.LogEvent("Armory", "Salvage", string.Format("{0}_{1}", item.Rarity.ToString().ToLower(), item is WeaponItem ? "weapon" : "armor"), item.Level - CharacterData.Instance.Level);
                    CharacterData.Manager.NeedSave();
                }
            }
        }
    }

}
