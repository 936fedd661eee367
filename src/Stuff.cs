/*
 * Builds the game's content catalogue from an XML node and Unity Resources into a single
 * StuffManager instance. That catalogue covers per-language legal texts, game types, perks, level
 * balance records, weapons and armor filtered by allow-lists, maps, shop sales, in-app purchases
 * and ladder rewards. Init creates the instance once and calls Load, which ends by publishing the
 * game types and maps into Main.Instance.Data for selectors. IsReady is set only when at least one
 * weapon and one armor were loaded. StuffPerk and StuffWeapon are data records whose text and
 * assets are looked up on demand from their Id or Key, and Achievements holds achievement ID
 * constants plus one mutable static flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DalriVex;
using DalriVex.FlatArmy;
using UnityEngine;
using L = DalriVex.Localization;
using UniLinq;

namespace DalriVex.FlatArmy
{
	public class StuffManager
	{
		public static StuffManager Instance { get; private set; }
		/// <summary>
		/// Stays false until Load reaches its last step with both the Armors and Weapons lists
		/// non-empty.
		/// </summary>
		public bool IsReady { get; private set; }


		/// <summary>
		/// Only the first call does anything; later calls are ignored even if they pass a different
		/// node. Instance is assigned before Load runs because Load reads Instance.Maps near its
		/// end.
		/// </summary>
		public static void Init(XmlNode stuffNode)
		{
			if (Instance == null)
			{
				Instance = new StuffManager();
				Instance.Load(stuffNode);
			}
		}

		public List<StuffWeapon> Weapons { get; private set; }

		public List<StuffArmor> Armors { get; private set; }

		public WeaponItem ClasterPart { get; private set; }

		public List<LadderScore> LadderScores { get; private set; }
		
		public List<BalanceRecord> BalanceList { get; private set; }
		public List<ShopItem> Sales { get; private set; }
		public List<InApplicationPurchase> IAPs { get; private set; }
		public List<StuffPerk> Perks { get; private set; }
		public List<Map> Maps { get; private set; }
		public List<GameTypeInfo> GameTypes { get; private set; }

		/// <summary>
		/// Keyed by the lowercased TextAsset name, with each value holding the file's non-empty
		/// lines.
		/// </summary>
		Dictionary<string, string[]> privacyPolicy, termsOfUse; 

		/// <summary>
		/// Linear search returning the first record whose Level matches, or the default value when
		/// no record does.
		/// </summary>
		public BalanceRecord GetBalanceInfo(int level)
		{
			return BalanceList.FirstOrDefault(o => o.Level == level);
		}
		
		public string[] PrivacyPolicy
		{
			get
			{
				// Keys were lowercased in Load, so CurrentLanguage only matches if it is lowercase
				// too. Without a match the "english" entry is used, and indexing throws
				// KeyNotFoundException if that is absent as well.
				if (privacyPolicy.ContainsKey(Localization.CurrentLanguage))
				{
					return privacyPolicy[Localization.CurrentLanguage];
				}
				return privacyPolicy["english"];
			}
		}
		public string[] TermsOfUse
		{
			get
			{
				if (termsOfUse.ContainsKey(Localization.CurrentLanguage))
				{
					return termsOfUse[Localization.CurrentLanguage];
				}
				return termsOfUse["english"];
			}
		}

		public void Load(XmlNode stuffNode)
		{
			privacyPolicy = new Dictionary<string, string[]>();
			foreach (var o in Resources.LoadAll("Text/PrivacyPolicy").Select(o => o as TextAsset))
			{
				// Splitting on CRLF with RemoveEmptyEntries drops blank lines, so a file with
				// LF-only endings becomes one line. Two assets whose names differ only by case
				// make Add throw.
				privacyPolicy.Add(o.name.ToLower(), o.text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
			}
			termsOfUse = new Dictionary<string, string[]>();
			foreach (var o in Resources.LoadAll("Text/TermsOfUse").Select(o => o as TextAsset))
			{
				termsOfUse.Add(o.name.ToLower(), o.text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
			}

			GameTypes = new List<GameTypeInfo>();
			// Creates four entries, types 1 to 4, each cast to GameTypeEnum with SelectorKey
			// "game_type_1" to "game_type_4".
			for (int type = 1; type < 5; type++)
			{
				GameTypes.Add(new GameTypeInfo()
				{
					SelectorKey = "game_type_" + type,
					Type = (GameRoom.GameTypeEnum) type,
					GivesExp = true,
					GivesElo = true,
					GivesChestsKeys = true,
				});
			}

			Perks = new List<StuffPerk>();
			// A missing section leaves an empty list. Otherwise each child node becomes one perk,
			// and the list is re-sorted by Id afterwards.
			if (stuffNode["perks"] != null)
			{
				foreach (XmlNode node in stuffNode["perks"].ChildNodes)
				{
					var perk = new StuffPerk();
					perk.Id = node.GetAttrInt("id");
					perk.Cost = node.GetAttrInt("cost");
					perk.RequiredLevel = node.GetAttrInt("required_level");
					perk.MaxPerkLevel = node.GetAttrInt("max_perk_level");
					perk.Value1 = node.GetAttrFloat("value1");
					perk.Value2 = node.GetAttrFloat("value2");
					Perks.Add(perk);
				}
				Perks = Perks.OrderBy(o => o.Id).ToList();
			}

			BalanceList = new List<BalanceRecord>();
			if (stuffNode["balance"] != null)
			{
				foreach (XmlNode node in stuffNode["balance"].ChildNodes)
				{
					var balance = new BalanceRecord();
					balance.Armor = new Interval(node.GetAttrFloat("armor_max"), node.GetAttrFloat("armor_min"));
					balance.DPS = new Interval(node.GetAttrFloat("dps_max"), node.GetAttrFloat("dps_min"));
					balance.Level = node.GetAttrInt("level");
					balance.Health = node.GetAttrFloat("base_hp");
					// Index 0 and 1 of the per-level dictionaries are filled from attributes
					// ending in 0 and 1. Add throws if the new record already holds the key.
					balance.CurrencyForLevel[0].Add(CurrencyEnum.Tags, node.GetAttrFloat("tags0"));
					balance.CurrencyForLevel[1].Add(CurrencyEnum.Tags, node.GetAttrFloat("tags1"));
					balance.CurrencyForLevel[0].Add(CurrencyEnum.Gold, node.GetAttrFloat("gold0"));
					balance.CurrencyForLevel[1].Add(CurrencyEnum.Gold, node.GetAttrFloat("gold1"));
					foreach(Rarity rarity in Helper.GetEnumValues<Rarity>())
					{
						// Each Rarity value reads the attributes named by its lowercased enum name
						// followed by 0 and 1.
						balance.PartsForLevel[0].Add(rarity, node.GetAttrFloat(rarity.ToString().ToLower() + "0"));
						balance.PartsForLevel[1].Add(rarity, node.GetAttrFloat(rarity.ToString().ToLower() + "1"));
					}

					balance.BaseUpgradePrice = node.GetAttrInt("base_upgrade_price");
					foreach (Rarity rarity in Helper.GetEnumValues<Rarity>())
					{
						var costs = new int[3];
						for (int i = 0; i < costs.Length; i++)
						{
							// The cost is (rarity index + 1) × base price × (step + 1). For
							// example, a base of 100 with rarity index 2 gives 300, 600 and 900.
							costs[i] = ((int) rarity + 1)*balance.BaseUpgradePrice*(i + 1);
						}
						// The second argument is base price × (rarity index + 1), which is 300 in
						// the same example.
						balance.RarityData[rarity] = new BalanceRecord.RarityInfo(costs, balance.BaseUpgradePrice*((int) rarity + 1));
					}

					BalanceList.Add(balance);
				}
				// Sorted by Level so the list runs in level order no matter what order the XML
				// used.
				BalanceList = BalanceList.OrderBy(o => o.Level).ToList();
			}

			Weapons = new List<StuffWeapon>();
			{
				var stuffWeapon = new StuffWeapon();
				stuffWeapon.StuffId = -10;
				stuffWeapon.Key = "frag_grenade";
				stuffWeapon.DamageType = DamageTypeEnum.HandGrenade;
				stuffWeapon.Slot = WeaponSlotEnum.Grenade;
				stuffWeapon.BulletMass = 10;
				stuffWeapon.BulletSpeed = 10;
				stuffWeapon.Custom = 1.5f;
				stuffWeapon.FixedDamage = 1;
				stuffWeapon.RateOfFireInterval = new Interval(1, 1);
				stuffWeapon.LevelInterval = new Interval(0, 99);
				Weapons.Add(stuffWeapon);
			}

			if (stuffNode["weapons"] != null)
			{
				// Only XML weapons whose key is in this array are kept; every other node is still
				// parsed, then dropped.
				string[] availableWeaponsKeys =
				{
					"melee7",
					"melee9",
					"shotgun9",
					"exclusive_weapon_tier_1",
					"rifle4",
					"rifle_premium_3",
					"rifle7",
					"launcher5",
					"sniperrifle_premium_1",
					"sniperrifle2",
					"shotgun5",
					"sniperrifle3",
					"melee8",
					"sniperrifle6",
					"sniperrifle1",
					"exclusive_weapon_tier_5",
					"exclusive_weapon_tier_3",
					"_zombie_range",
					"rifle3",
					"launcher8",
					"rifle2",
					"melee_premium_2",
					"shotgun1",
					"rifle5",
					"shotgun2",
					"rifle9",
					"launcher1",
					"shotgun_premium_2",
					"melee_premium_1",
					"sniperrifle9",
					"melee3",
					"sniperrifle_premium_2",
					"shotgun8",
					"shotgun4",
					"rifle8",
					"melee5",
					"rifle10",
					"rifle6",
					"_claw",
					"rifle1",
					"launcher10",
					"launcher_premium_1",
					"launcher7",
					"sniperrifle8",
					"launcher4",
					"launcher2",
					"launcher6",
					"shotgun3",
					"launcher3",
					"launcher9",
					"rifle_premium_2",
					"melee2",
					"melee_premium_3",
					"sniperrifle10",
					"shotgun_premium_3",
					"frag_grenade",
					"shotgun6",
					"rifle11",
					"sniperrifle7",
					"exclusive_weapon_tier_2",
					"shotgun_premium_1",
					"sniperrifle5",
					"rifle_premium_1",
					"launcher_premium_2",
					"shotgun7",
					"sniperrifle4",
					"melee6",
					"melee1",
					"exclusive_weapon_tier_4",
					"melee4",
				};
				foreach (XmlNode node in stuffNode["weapons"].ChildNodes)
				{
					var stuffWeapon = new StuffWeapon();
					stuffWeapon.StuffId = node.GetAttrInt("id");
					stuffWeapon.Key = node.GetAttrStr("key");
					stuffWeapon.Rarity = (Rarity) node.GetAttrInt("rarity");
					// Casting through byte keeps only the low 8 bits, so a value of 257 becomes 1.
					stuffWeapon.DamageType = (DamageTypeEnum) (byte) node.GetAttrInt("mech");
					stuffWeapon.LevelInterval = new Interval(node.GetAttrInt("level_min"), node.GetAttrInt("level_max"));
					stuffWeapon.BulletMass = node.GetAttrInt("bullet_mass");
					stuffWeapon.BulletSpeed = node.GetAttrInt("bullet_speed");
					stuffWeapon.Custom = node.GetAttrFloat("custom");
					// Cooldowns in milliseconds become shots per second as 1000 / cooldown, so 250
					// ms gives 4. The minimum cooldown produces the higher rate and is passed
					// first. A cooldown of 0 yields float infinity.
					stuffWeapon.RateOfFireInterval = new Interval(1000f/node.GetAttrInt("cooldown_min"), 1000f/node.GetAttrInt("cooldown_max"));
					// Read as a float, then truncated toward zero, so 2.9 becomes 2.
					stuffWeapon.HeatPerShot = (int) node.GetAttrFloat("heat_per_shot");

					// The slot comes from the damage type: Claw goes to melee, HandGrenade to
					// grenade, and every other type to primary.
					if (stuffWeapon.DamageType == DamageTypeEnum.Claw)
					{
						stuffWeapon.Slot = WeaponSlotEnum.Melee;
					}
					else if (stuffWeapon.DamageType == DamageTypeEnum.HandGrenade)
					{
						stuffWeapon.Slot = WeaponSlotEnum.Grenade;
					}
					else
					{
						stuffWeapon.Slot = WeaponSlotEnum.Primary;
					}
					if (availableWeaponsKeys.Contains(stuffWeapon.Key))
					{
						Weapons.Add(stuffWeapon);
					}
				}
			}

			Armors = new List<StuffArmor>();
			if (stuffNode["armors"] != null)
			{
				// Only armor whose key appears in this array is added to Armors.
				string[] availableArmorKeys =
				{
					"legs1",
					"head15",
					"head23",
					"legs6",
					"head21",
					"body6",
					"body9",
					"body8",
					"body1",
					"head10",
					"body15",
					"legs5",
					"head24",
					"legs4",
					"head18",
					"body2",
					"head1",
					"head8",
					"head22",
					"head20",
					"legs8",
					"body26",
					"body16",
					"head5",
					"body4",
					"legs14",
					"head17",
					"body25",
					"head13",
					"body11",
					"head7",
					"head6",
					"head3",
					"head2",
					"head16",
					"head25",
					"head14",
					"legs9",
					"legs2",
					"legs12",
					"legs13",
					"legs15",
					"legs25",
					"body12",
					"legs11",
					"body10",
					"body13",
					"body5",
					"legs10",
					"body14",
					"legs16",
					"head4",
					"legs7",
					"head12",
					"head11",
					"body7",
					"head19",
					"legs26",
					"head9",
					"legs3",
					"body3",
				};
				foreach (XmlNode node in stuffNode["armors"].ChildNodes)
				{
					var stuffArmor = new StuffArmor();
					stuffArmor.StuffId = node.GetAttrInt("id");
					stuffArmor.Key = node.GetAttrStr("key");
					stuffArmor.Rarity = (Rarity) node.GetAttrInt("rarity");
					// As with weapons, the byte cast keeps only the low 8 bits of armor_type.
					stuffArmor.Slot = (ArmorSlotEnum) (byte) node.GetAttrInt("armor_type");
					stuffArmor.LevelInterval = new Interval(node.GetAttrInt("level_min"), node.GetAttrInt("level_max"));

					if (availableArmorKeys.Contains(stuffArmor.Key))
					{
						Armors.Add(stuffArmor);
					}
				}
			}

			Maps = new List<Map>();
			// Two fixed maps with ids -2 and -1 come first. The tutorial is disabled, so the
			// selector list built at the end of Load excludes it.
			Maps.Add(new Map("random", -2) {Disabled = false, SoloEligible = true, TeamEligible = true});
			Maps.Add(new Map("tutorial_level", -1) {Disabled = true});
			if (stuffNode["maps"] != null)
			{
				foreach (XmlNode node in stuffNode["maps"].ChildNodes)
				{
					// Both eligibility flags default to true when the attribute is missing.
					var map = new Map(
						node.GetAttrStr("key"),
						node.GetAttrInt("id"))
					{
						MinLevel = node.GetAttrInt("min_level"),
						TeamEligible = node.GetAttrBool("team_eligible", true),
						SoloEligible = node.GetAttrBool("solo_eligible", true),
					};
					Maps.Add(map);
				}
			}

			Sales = new List<ShopItem>();
			var salesNode = stuffNode["sales"];
			if (salesNode != null)
			{
				foreach (XmlNode node in salesNode.ChildNodes)
				{
					// One ShopItem is built per child of each sale node. Discount, currency,
					// price, id and key come from the parent sale node, so all items in one sale
					// share them.
					foreach (XmlNode itemNode in node.ChildNodes)
					{
						// A sale_type of 1 creates a ShopItemSpecialChest; a missing attribute
						// counts as 0.
						var enumSaleType = node.GetAttrInt("sale_type", 0);
						var item = new ShopItem();
						if (enumSaleType == 1)
						{
							item = new ShopItemSpecialChest();
						}
						item.Discount = node.GetAttrInt("discount");
						item.Currency = (CurrencyEnum) node.GetAttrInt("currency");
						item.Price = (int) node.GetAttrFloat("price");
						item.Id = node.GetAttrInt("id");
						item.Key = node.GetAttrStr("key");
						item.SaleType = enumSaleType;

						string nodeValueItemType = itemNode.GetAttrStr("item_type");
						switch (nodeValueItemType)
						{
							case "StuffPremium":
								item.ItemType = PurchaseType.Premium;
								break;
							case "StuffChest":
								item.ItemType = PurchaseType.Chest;
								item.Custom = itemNode.GetAttrInt("rarity");
								item.Value = itemNode.GetAttrInt("chest_type");
								// Only special sales read a timing index and chest value, and both
								// come from the item node.
								if (item.SaleType == 1)
								{
									item.TimePressIndex = itemNode.GetAttrInt("id");
									item.ValueType = itemNode.GetAttrInt("chest_value");
								}
								break;
							case "StuffCurrency":
								item.ItemType = PurchaseType.Tags;
								item.Value = itemNode.GetAttrInt("amount");
								// Unlike amount, meta is read from the parent sale node.
								item.Custom = node.GetAttrInt("meta");
								break;
							// An unknown item_type logs a warning, and continue moves to the next
							// item node without adding anything.
							default:
								Debug.LogWarning("[StuffManager] sales node has wrong item_type: " + nodeValueItemType);
								continue;
						}
						Sales.Add(item);
					}
				}
			}

			var iapsNode = stuffNode["iaps"];
			IAPs = new List<InApplicationPurchase>();
			if(iapsNode != null)
			{
				// Each child node is parsed by InApplicationPurchase.Load in document order.
				foreach (XmlNode node in iapsNode.ChildNodes)
				{
					var iap = new InApplicationPurchase();
					iap.Load(node);
					IAPs.Add(iap);
				}
			}


			// LadderScores is created only when elo_rewards exists; otherwise it keeps its default
			// of null, unlike the other lists.
			if(stuffNode["elo_rewards"] != null)
			{
				LadderScores = new List<LadderScore>();
				foreach(XmlNode node in stuffNode["elo_rewards"].ChildNodes)
				{
					var score = new LadderScore();
					score.League = node.GetAttrInt("league");
					score.Division = node.GetAttrInt("division");
					score.SoftReward = node.GetAttrInt("reward_soft");
					score.HardReward = node.GetAttrInt("reward_hard");
					LadderScores.Add(score);
				}
			}

			// Publishes the game types as selector values and preselects the first one, type 1.
			Main.Instance.Data.Set(ListItemSelector.ValuesDataname("mission_gametype"), GameTypes.Cast<ISelectorItem>().ToList());
			var gameTypeSelected = GameTypes.First();
			Main.Instance.Data.Set("mission_gametype", gameTypeSelected);
			{
				// Lists enabled maps that accept the selected game type, ordered by MinLevel.
				// First throws InvalidOperationException if no map qualifies.
				var mapList = Instance.Maps.Where(o => !o.Disabled && o.IsValidGameType(gameTypeSelected.Type)).OrderBy(m => m.MinLevel).Cast<ISelectorItem>().ToList();
				Main.Instance.Data.Set("current_selected_map", mapList.First());
				Main.Instance.Data.Set(ListItemSelector.ValuesDataname("current_selected_map"), mapList);
				// Returning early still leaves the game types and maps published, but IsReady
				// stays false.
				if (Armors.Count == 0 || Weapons.Count == 0)
				{
					return;
				}
				IsReady = true;
			}
		}
	}

	public class StuffPerk
	{
		public PerkTypeEnum PerkType
		{
			get
			{
				// Resolved from Id on every read, not stored.
				return PerkInfo.GetPerkTypeById(Id);
			}
		}
		public int Id { get; set; }
		public int RequiredLevel { get; set; }
		public int MaxPerkLevel { get; set; }

		public int Cost { get; set; }
		public float Value1 { get; set; }
		public float Value2 { get; set; }

		public string Name
		{
			get
			{
				// Each read looks up the localized name under the key "perk_name_" plus Id.
				return L._("perk_name_" + Id);
			}
		}

		public string GetDescription(int level)
		{
			// Levels below 1 count as 1. With Value1 = 5 and level 3, the first format argument is
			// 15.
			return L._("perk_desc_" + Id, Value1*(level >= 1 ? level : 1), Value2 * (level >= 1 ? level : 1));
		}
	}

	public class StuffWeapon
	{
		public int StuffId{ get; set; }
		public string Key{ get; set; }
		public Interval LevelInterval { get; set; }
		public float FixedDamage { get; set; }
		public Rarity Rarity{ get; set; }
		public DamageTypeEnum DamageType{ get; set; }
		public WeaponSlotEnum Slot { get; set; }

		public Interval RateOfFireInterval{ get; set; }
		public float BulletSpeed{ get; set; }
		public float BulletMass{ get; set; }
		public float Custom{ get; set; }
		// the 'amount' of energy spent to make single shot
		public int HeatPerShot{ get; set; }


		public string DisplayName
		{
			get
			{
				// The key is built from the numeric Rarity and DamageType, for example
				// "weapon_rarity_2_5".
				return L._(string.Format("weapon_rarity_{0}_{1}", (int) Rarity, (int) DamageType));
			}
		}

		public WeaponPrefabInfo PrefabInfo
		{
			// Each access loads the prefab again through the Prefab property and then fetches its
			// component.
			get { return Prefab.GetComponent<WeaponPrefabInfo>(); }
		}

		public GameObject Prefab
		{
			// Resources.Load returns null when no prefab exists under this Key.
			get { return Resources.Load<GameObject>("Weapons/__prefabs/" + Key); }
		}

		public Sprite Icon
		{
			get { return Resources.Load<Sprite>("Textures/WeaponIcons/" + Key); }
		}

		public Sprite MeshIcon
		{
			// The sprite is chosen by the lowercased DamageType name, so all weapons of one damage
			// type share it.
			get { return Resources.Load<Sprite>("Textures/GunMesh/" + DamageType.ToString().ToLower()); }
		}

		public override string ToString()
		{
			return string.Format("[StuffWeapon] {0} {1} {2} {3}", StuffId, Key, Rarity, DamageType);
		}

		public StuffWeapon()
		{
			// NaN compares unequal to every value, itself included, so code testing FixedDamage
			// has to use float.IsNaN.
			FixedDamage = float.NaN;
		}
	}

	/// <summary>
	/// Constant achievement ID strings grouped by theme.
	/// </summary>
	public static class Achievements
	{
		public const string achievementGrunt = "ACHIEVEMENT_ID_GRUNT";
		public const string achievementSeasoned = "ACHIEVEMENT_ID_SEASONED";
		public const string achievementHardboiled = "ACHIEVEMENT_ID_HARDBOILED";
		public const string achievementDestroyer = "ACHIEVEMENT_ID_DESTROYER";


		public const string achievementShooter = "ACHIEVEMENT_ID_SHOOTER";
		public const string achievementTrooper = "ACHIEVEMENT_ID_TROOPER";
		public const string achievementBullseye = "ACHIEVEMENT_ID_BULLSEYE";
		public const string achievementGrenadier = "ACHIEVEMENT_ID_GRENADIER";
		public const string achievementHasher = "ACHIEVEMENT_ID_HASHER";
		public const string achievementHeadHunter = "ACHIEVEMENT_ID_HEAD_HUNTER";


		public const string achievementAFistfulOfDollars = "ACHIEVEMENT_ID_A_FISTFUL_OF_DOLLARS";
		public const string achievementForAFewDollarsMore = "ACHIEVEMENT_ID_FOR_A_FEW_DOLLARS_MORE";
		public const string achievementLordOfWar = "ACHIEVEMENT_ID_LORD_OF_WAR";

		public const string achievementThreeInARow = "ACHIEVEMENT_ID_THREE_IN_A_ROW";
		public const string achievementSerialKiller = "ACHIEVEMENT_ID_SERIAL_KILLER";
		public const string achievementPayback = "ACHIEVEMENT_ID_PAYBACK";

		public const string achievementLiveDieRepeat = "ACHIEVEMENT_ID_LIVE_DIE_REPEAT";
		public const string achievementEverySecondCounts = "ACHIEVEMENT_ID_EVERY_SECOND_COUNTS";
		public const string achievementUltraviolence = "ACHIEVEMENT_ID_ULTRAVIOLENCE";

		public const string achievementExclusive = "ACHIEVEMENT_ID_EXCLUSIVE";
		public const string achievementBulletproof = "ACHIEVEMENT_ID_BULLETPROOF";

		public const string achievementWellBeTogetherInParadise = "ACHIEVEMENT_ID_WELL_BE_TOGETHER_IN_PARADISE";
		public const string achievementObstaclesInOurPath = "ACHIEVEMENT_ID_OBSTACLES_IN_OUR_PATH";

		public const string achievementGraduate = "ACHIEVEMENT_ID_GRADUATE";
		public const string achievementMyFirstTime = "ACHIEVEMENT_ID_MY_FIRST_TIME";

		/// <summary>
		/// A process-wide mutable static that starts as true and is not touched anywhere in this
		/// code.
		/// </summary>
		public static bool NeedAchieveBulletproof = true;
	}
}
