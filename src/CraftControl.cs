/*
 * Runs the crafting window: it builds one selectable card per rarity for armor and for weapons,
 * shows the parts the selected card needs, and spends parts, tags and gold to create an item.
 * Selecting a card sets currentCard, and BuildPartsForCard then fills goldPrice, tagsPrice and
 * items, which DoCraft and DoCraftNoQ later read. Crafting with missing parts goes through a
 * confirmation message box whose answer comes back through the messagebox_closed event. CanCraft
 * also decides which card texts are dimmed and the blink flag stored under the craft key.
 */
namespace DalriVex.FlatArmy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FSM;
    using UnityEngine;
    using UnityEngine.UI;
    using DalriVex.Center;

    public class CraftControl : BaseBindableBehaviour
    {
        public GameObject cardPrefab;
        public GameObject partCardPrefab;

        public Sprite[] weaponIcons;
        public Sprite[] armorIcons;

        public Image blueprintImage;
        public Text craftButtonText;

        public const string SelectItemTab = "craft_window_select_item";
        public const string CraftButton = "do_craft";
        public const string LeftPanelInteractable = "craft_window_left_panel_interactable";

        /// <summary>
        /// Filled by ReBuildCards in pairs per rarity, armor card first, then weapon card.
        /// </summary>
        List<CraftListCard> cards;
        /// <summary>
        /// Part cards for the selected card; destroyed and recreated on every BuildPartsForCard
        /// call.
        /// </summary>
        List<CraftPartCard> partCards;

        CraftListCard currentCard;
        /// <summary>
        /// Owned parts consumed by a craft, each with Amount -1; parts the player lacks are left
        /// out because they are paid for in gold instead.
        /// </summary>
        List<InventoryItem> items;
        /// <summary>
        /// Gold for missing parts, summed from ServerSettings.PartPrices; 0 when every part is
        /// owned, which skips the purchase question.
        /// </summary>
        int goldPrice;
        int tagsPrice;

        void Start()
        {
            // The prefabs stay in the hierarchy as hidden templates; clones are activated and
            // parented beside them.
            this.cardPrefab.SetActive(false);
            this.partCardPrefab.SetActive(false);

            this.cards = new List<CraftListCard>();
            this.partCards = new List<CraftPartCard>();

            this.BindEvent(CraftControl.CraftButton, new ActionEvent(this.DoCraft));
            this.BindEvent(CraftControl.SelectItemTab, new DZEvent(this.SelectTab));
            this.BindEvent("messagebox_closed", new DZEvent(this.MessageBoxClosed));
            this.BindEvent("rebuild_craft", () =>
            {
                this.UpdateCardsStatus();
            });

            this.BindChangeField(CraftControl.LeftPanelInteractable, new ActionEvent(this.OnLeftPanelInteractable));

            // Building the cards selects the first card, which sets currentCard before any status
            // update reads it; OnLeftPanelInteractable runs afterwards so the initial interactable
            // state and colors apply to the new cards.
            this.ReBuildCards();
            this.OnLeftPanelInteractable();
            this.CheckBlinkCrafts();
        }

        void SelectTab(ZEventArgs args)
        {
            // Args[0] holds the rarity as an int and Args[1] the weapon flag; First throws if no
            // card matches. Turning the toggle on fires its listener, so this selects the card
            // just as a click would.
            var rarity = (Rarity)(int)args.Args[0];
            var isWeapon = (bool)args.Args[1];
            this.cards.First(o => o.Rarity == rarity && o.IsWeapon == isWeapon).toggle.isOn = true;
        }

        void OnLeftPanelInteractable()
        {
            // Defaults to true when the model has no value. SetInteractable resets text to white
            // or 0.33 alpha, so when enabled the craftability colors are applied again afterwards.
            var state = this.Model.GetBool(CraftControl.LeftPanelInteractable, true);
            this.cards.ForEach(o =>
            {
                o.SetInteractable(state);
            });
            if (state)
            {
                this.UpdateCardColors();
            }
        }

        void MessageBoxClosed(ZEventArgs args)
        {
            // Only answers to the buy_parts question are handled here. Gold is checked against
            // goldPrice from BuildPartsForCard before crafting.
            if (args.Args[0].ToString() == "buy_parts")
            {
                if ((int)args.Args[1] == (int)MessageBoxResult.YES)
                {
                    if (CharacterData.Instance.GetCurrency(CurrencyEnum.Gold) < this.goldPrice)
                    {
                        Main.Send("messagebox_show", this, MessageContent.GetWindow(
                            "isnt_enough_gold", 
                            L._("isnt_enough_gold"), 
                            new[] { "yes", "no" }));
                    }
                    else
                    {
                        DoCraftNoQ();
                    }
                }
            }
        }

        void DoCraft()
        {
            // Missing parts cost gold, so the player confirms first; the answer arrives in
            // MessageBoxClosed.
            if (this.goldPrice > 0)
            {
                Main.Send("messagebox_show", this, MessageContent.GetWindow(
                    "buy_parts",
                    L._("buy_parts_question", this.goldPrice),
                    new[] { "yes", "no" }));
            }
            else
            {
                DoCraftNoQ();
            }
        }

        void DoCraftNoQ()
        {
            // Tags are needed for every craft; with too few, a message is shown and nothing is
            // spent.
            if (CharacterData.Instance.GetCurrency(CurrencyEnum.Tags) < this.tagsPrice)
            {
                Main.Send("messagebox_show", this, MessageContent.GetWindow(
                    "isnt_enough_tags",
                    L._("isnt_enough_tags"),
                    new[] { "yes", "no" }));
            }
            else
            {
                IRewardItem reward;
                if (this.currentCard.IsWeapon)
                {
                    reward = WeaponItem.Create(this.currentCard.Rarity, (DamageTypeEnum)255); // random
                }
                else
                {
                    reward = ArmorItem.Create(this.currentCard.Rarity);
                }

                // On the first craft the reward is replaced with a rifle-type weapon of the card's
                // rarity, even when an armor card is selected, and the tutorial flag is set so
                // later crafts take the branch above.
                if (!CharacterData.Instance.TutorialCompleteCraft)
                {
                    CharacterData.Instance.TutorialCompleteCraft = true;
                    reward = WeaponItem.Create(this.currentCard.Rarity, DamageTypeEnum.Rifle);
                }

                UpdateCardColors();
                UpdateCardsStatus();

                // Gold is charged only when parts were missing; owned parts in items are passed to
                // ChangeInventoryItemsAmount carrying their Amount of -1.
                if (this.goldPrice > 0)
                {
                    CharacterData.Instance.ChangeCurrency(CurrencyEnum.Gold, -this.goldPrice);
                }
                CharacterData.Instance.ChangeCurrency(CurrencyEnum.Tags, -this.tagsPrice);
                foreach (var x in this.items)
                {
                    CharacterData.Instance.ChangeInventoryItemsAmount(x);
                }

                CharacterData.Instance.AddRewardItem(reward);
                Main.Send("show_reward_window", this, new List<IRewardItem> { reward });

                // The label joins the lowercased rarity name and the item kind, so a weapon card
                // gives the rarity name followed by _weapon.
                SGAnalytics.LogEvent("Armory", "Craft", string.Format("{0}_{1}", this.currentCard.Rarity.ToString().ToLower(), this.currentCard.IsWeapon ? "weapon" : "armor"));
                CharacterData.Manager.NeedSave();
            }
        }

        /// <summary>
        /// Cards are ordered armor then weapon for each rarity in enum order. The icon arrays are
        /// indexed by the rarity's int value, so they need an entry for every rarity.
        /// </summary>
        void ReBuildCards()
        {
            foreach (var x in this.cards)
            {
                Destroy(x.gameObject);
            }
            this.cards.Clear();

            foreach (var rarity in Helper.GetEnumValues<Rarity>())
            {
                var cardBlock = Instantiate(this.cardPrefab);
                cardBlock.SetActive(true);
                cardBlock.transform.SetParentClear(this.cardPrefab.transform.parent);
                var card = cardBlock.GetComponent<CraftListCard>();
                card.Set(
                    this.armorIcons[(int)rarity],
                    L._(string.Format("armor_rarity_{0}", (int)rarity)),
                    rarity,
                    false,
                    this.CardPressed);
                this.cards.Add(card);

                cardBlock = Instantiate(this.cardPrefab);
                cardBlock.SetActive(true);
                cardBlock.transform.SetParentClear(this.cardPrefab.transform.parent);
                card = cardBlock.GetComponent<CraftListCard>();
                card.Set(
                    this.weaponIcons[(int)rarity],
                    L._(string.Format("weapon_rarity_{0}", (int)rarity)),
                    rarity,
                    true,
                    this.CardPressed);
                this.cards.Add(card);
            }

            // Switching on the first toggle, the armor card of the first rarity, calls CardPressed
            // through the toggle listener, which sets the currentCard that UpdateCardsStatus reads
            // below.
            this.cards.FirstOrDefault().SetValue(true);

            this.UpdateCardsStatus();
        }

        /// <summary>
        /// Also bound to the rebuild_craft event, so the window can be refreshed from outside
        /// through that event.
        /// </summary>
        void UpdateCardsStatus()
        {
            this.UpdateCardColors();
            this.BuildPartsForCard(this.currentCard);
            this.CheckBlinkCrafts();
        }

        void UpdateCardColors()
        {
            foreach (var x in this.cards)
            {
                // Cards that can't be crafted from owned parts get half-transparent text; tags are
                // not considered here.
                x.text.color = !CraftControl.CanCraft(x.Rarity, x.IsWeapon) ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f,1f,1f,1f);
            }
        }

        void CardPressed(CraftListCard card)
        {
            // Blueprint files are numbered from 1, so rarity value 0 on a weapon card loads
            // Textures/Blueprints/weapon_1.
            if (card != null)
                this.blueprintImage.sprite = Resources.Load<Sprite>(string.Format("Textures/Blueprints/{0}_{1}", card.IsWeapon ? "weapon" : "armor", (int)card.Rarity + 1));
            else
                this.blueprintImage.sprite = null;
                
            this.currentCard = card;
            this.BuildPartsForCard(card);
        }

        /// <summary>
        /// Adds to CanCraft a check that the tags cover this rarity's CraftPrice at the character's
        /// level; since CanCraft requires every part, no gold is involved.
        /// </summary>
        public static bool CanCraftWithMoney(Rarity rarity, bool isWeapon)
        {
            if (CanCraft(rarity, isWeapon))
            {
                var balance = StuffManager.Instance.GetBalanceInfo(CharacterData.Instance.Level);
                var tagsPrice = balance.RarityData[rarity].CraftPrice;
            
                if (CharacterData.Instance.GetCurrency(CurrencyEnum.Tags) >= tagsPrice)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A weapon needs one each of WeaponPart subtypes 0, 1 and 2, armor needs ArmorPart
        /// subtypes 0 and 1, and both need CommonPart subtype 0, all at the given rarity. The
        /// &amp;= keeps checking every slot, and any count below 1 makes the result false.
        /// </summary>
        public static bool CanCraft(Rarity rarity, bool isWeapon)
        {
            var slots = isWeapon ? 3 : 2;
            var can = true;

            for (int i = 0; i < slots; i++)
            {
                var x = new InventoryItem();
                x.Rarity = rarity;
                x.ItemSubtype = i;
                x.ItemType = isWeapon ? InventoryItem.InventoryItemTypeEnum.WeaponPart : InventoryItem.InventoryItemTypeEnum.ArmorPart;
                var haveAmount = CharacterData.Instance.GetInventoryItemsAmount(x);
                can &= haveAmount >= 1;
            }
            for (int i = 0; i < 1; i++)
            {
                var x = new InventoryItem();
                x.Rarity = rarity;
                x.ItemSubtype = i;
                x.ItemType = InventoryItem.InventoryItemTypeEnum.CommonPart;
                var haveAmount = CharacterData.Instance.GetInventoryItemsAmount(x);
                can &= haveAmount >= 1;
            }

            return can;
        }

        /// <summary>
        /// Recomputes prices, consumed parts and part cards for the card. A part counts as active
        /// when at least one is owned, since -(int)Amount is 1. Example: a weapon card with
        /// subtypes 0 and 2 owned but subtype 1 and the common part missing shows four cards, puts
        /// two entries in items and sets goldPrice to twice PartPrices for that rarity.
        /// </summary>
        void BuildPartsForCard(CraftListCard card)
        {
            foreach (var x in this.partCards)
            {
                Destroy(x.gameObject);
            }
            this.partCards.Clear();

            var slots = card.IsWeapon ? 3 : 2;
            var balance = StuffManager.Instance.GetBalanceInfo(CharacterData.Instance.Level);
            this.goldPrice = 0;
            this.tagsPrice = balance.RarityData[card.Rarity].CraftPrice;
            // The craft button shows only the tags price; gold for missing parts is asked for in
            // the message box.
            this.craftButtonText.text = this.tagsPrice.ToString();
            this.items = new List<InventoryItem>();
            for (int i = 0; i < slots; i++)
            {
                var x = new InventoryItem();
                x.Rarity = card.Rarity;
                x.ItemSubtype = i;
                x.ItemType = card.IsWeapon ? InventoryItem.InventoryItemTypeEnum.WeaponPart : InventoryItem.InventoryItemTypeEnum.ArmorPart;
                x.Amount = -1;
                var haveAmount = CharacterData.Instance.GetInventoryItemsAmount(x);
                var active = haveAmount >= -(int)x.Amount;

                var cardBlock = Instantiate(this.partCardPrefab);
                cardBlock.SetActive(true);
                cardBlock.transform.SetParentClear(this.partCardPrefab.transform.parent);
                var partCard = cardBlock.GetComponent<CraftPartCard>();
                partCard.Set(
                    x.Icon,
                    card.Rarity,
                    haveAmount,
                    active);
                this.partCards.Add(partCard);


                if (!active)
                {
                    this.goldPrice += ServerSettings.PartPrices[card.Rarity];
                }
                else
                {
                    this.items.Add(x);
                }
            }
            // Same steps for the single common part that every recipe needs.
            for (int i = 0; i < 1; i++)
            {
                var x = new InventoryItem();
                x.Rarity = card.Rarity;
                x.ItemSubtype = i;
                x.ItemType = InventoryItem.InventoryItemTypeEnum.CommonPart;
                x.Amount = -1;
                var haveAmount = CharacterData.Instance.GetInventoryItemsAmount(x);
                var active = haveAmount >= -(int)x.Amount;

                var cardBlock = Instantiate(this.partCardPrefab);
                cardBlock.SetActive(true);
                cardBlock.transform.SetParentClear(this.partCardPrefab.transform.parent);
                var partCard = cardBlock.GetComponent<CraftPartCard>();
                partCard.Set(
                    x.Icon,
                    card.Rarity,
                    haveAmount,
                    active);
                this.partCards.Add(partCard);


                if (!active)
                {
                    this.goldPrice += ServerSettings.PartPrices[card.Rarity];
                }
                else
                {
                    this.items.Add(x);
                }
            }
        }

        /// <summary>
        /// Sets the blink flag when at least one rarity, as armor or weapon, can be crafted from
        /// owned parts; both loops stop at the first match.
        /// </summary>
        void CheckBlinkCrafts()
        {
            bool[] weaponFlags = { false, true };
            bool show = false;

            foreach (var rarity in Helper.GetEnumValues<Rarity>())
            {
                if (show)
                    break;

                foreach (var isWeapon in weaponFlags)
                {
                    if (CanCraft(rarity, isWeapon))
                    {
                        show = true;
                        break;
                    }
                }
            }

            Main.Instance.Data.Set(ButtonControl.GetBlinkKey("craft"), show);
        }
    }

    /// <summary>
    /// List entry for one rarity and item kind, wrapping a Toggle whose switch-on calls the
    /// callback.
    /// </summary>
    public class CraftListCard : MonoBehaviour
    {
        public Image background;
        public Image checkmarkBackground;
        public Image tintBackground;
        public Image iconImage;
        public Text text;
        public Toggle toggle;

        System.Action<CraftListCard> callback;

        public bool IsWeapon { get; set; }
        public Rarity Rarity { get; set; }

        public void Set(Sprite icon, string text, Rarity rarity, bool isWeapon, System.Action<CraftListCard> callback)
        {
            this.iconImage.sprite = icon;
            this.text.text = text.ToUpper();
            this.background.color = Helper.GetRarityColor(rarity);
            this.checkmarkBackground.color = Helper.GetRarityColor(rarity, 0.3f);
            this.tintBackground.color = Helper.GetRarityColor(rarity, 0.13f);
            this.callback = callback;
            this.Rarity = rarity;
            this.IsWeapon = isWeapon;
            // A listener is added on each Set call; here each card is set once right after it is
            // instantiated.
            this.toggle.onValueChanged.AddListener(OnvalueChanged);
        }

        public void SetValue(bool value)
        {
            this.toggle.isOn = value;
        }

        void OnvalueChanged(bool newValue)
        {
            // Only switching on reports, so a toggle turned off by another selection triggers
            // nothing.
            if (newValue && this.callback != null)
            {
                this.callback(this);
            }
        }

        public void SetInteractable(bool value)
        {
            this.toggle.interactable = value;
            this.text.color = value ? Color.white : new Color(1, 1, 1, 0.33f);
        }
    }

    /// <summary>
    /// Shows one required part as owned/1, with icon and text dimmed when none is owned.
    /// </summary>
    public class CraftPartCard : MonoBehaviour
    {
        public Image icon;
        public Text text;

        public int Amount { get; set; }

        public void Set(Sprite icon, Rarity rarity, int amount, bool active)
        {
            this.icon.sprite = icon;
            this.text.text = string.Format("{0}/{1}", amount, 1);
            this.Amount = amount;
            this.icon.color = Helper.GetRarityColor(rarity, active ? 1 : 0.5f);
            if (!active)
            {
                this.text.color = new Color32(255, 255, 255, 128);
            }
        }
    }

}
