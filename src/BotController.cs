/*
 * Keeps a networked room filled with NPC combat bots and, in team modes, moves bots between teams
 * to even them out. It is built around a Photon `Client`; a half-second `Timer` on `CheckCount`
 * drives the work, and only the master client acts. Each check adds or removes at most one bot and
 * reassigns at most one bot's team, so larger gaps close over several ticks. `AddBot` names each
 * bot and gives it level, armor and weapon properties before handing it to the client's `AddNpc`.
 */
using UnityEngine;
using UniLinq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

namespace DalriVex.FlatArmy
{
	public class BotController : TimersManager
	{
		protected Client photonClient;
		/// <summary>
		/// Incremented by `GetNextNameId` to number offline bot names.
		/// </summary>
		protected int currentid = 0;

		/// <summary>
		/// Default name pool; the constructor replaces it with the lines of the `Text/nicknames`
		/// resource when that resource has text.
		/// </summary>
		private string[] botNames =
			{ "BartleR",
			  "Car Mack", "Lord British", "Gabe", "Sid",
			  "Alan", "Markus", "Ramii", "Hideo",
			  "Ilari", "Oscar", "Reinaldo", "Juha",
			  "Chris", "Archi", "Torulf", "Olivern" };

		public BotController(Client photonClient)
		{
			this.photonClient = photonClient;

			var textAsset = Resources.Load<TextAsset>("Text/nicknames");
			if (textAsset != null && !string.IsNullOrEmpty(textAsset.text))
				this.botNames = textAsset.text.Split(new string[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Only the room's NPC entries, not humans, so `PlayerCount` counts bots alone.
		/// </summary>
		public System.Collections.Generic.IEnumerable<NpcPlayer> Players
		{
			get
			{
				return photonClient.CurrentRoom.Players
					.Where(p => p.Value is NpcPlayer)
					.Select(p => p.Value as NpcPlayer);
			}
		}

		public int PlayerCount
		{
			get
			{
				return this.Players.Count();
			}
		}

		protected int GetNextNameId
		{
			get
			{
				// Pre-increment, then modulo: with `currentid` at 9998 this yields 9999 % 9999 =
				// 0, then 1, so ids wrap instead of growing past 9998.
				return ++currentid % 9999;
			}
		}

		[Timer(0.5f, false)]
		private void CheckCount()
		{
			// Nothing runs for a pending tutorial registration or a non-master client, so only one
			// client in a room spawns or moves bots.
			if (Options.DisableBotSpawn && Debug.isDebugBuild) return;
            if (CharacterData.Instance.TutorialNeedRegistration)return;
			if (!this.photonClient.LocalPlayer.IsMasterClient) return;

			// Uses the room's full player count, humans included, against a target of 4: with 2
			// humans and 1 bot, one bot is added this tick.
			int paddingCount = 4;
			int deltaMin = paddingCount - this.photonClient.CurrentRoom.PlayerCount;
			if (deltaMin > 0)
			{
                AddBot();
			}

			int deltaMax = this.photonClient.CurrentRoom.PlayerCount - paddingCount;
			if (deltaMax > 0)
			{
                RemoveBot();
			}

			if (this.photonClient.CurrentRoom.GameType == GameRoom.GameTypeEnum.TeamDeathmatch
				|| this.photonClient.CurrentRoom.GameType == GameRoom.GameTypeEnum.Conquest)
			{
				// Humans are the local and remote players; bots are `CombatBot` entries counted
				// separately so that only bots are moved.
				var combatPlayers = this.photonClient.CurrentRoom.Players.Values
					.Where(o => o is LocalPlayer || o is RemotePlayer)
					.Cast<GamePlayer>();
				var bots = this.photonClient.CurrentRoom.Players.Values
					.Where(o => o is CombatBot)
					.Cast<CombatBot>();

				int playersT1 = combatPlayers.Count(o => o.Team == 1);
				int playersT2 = combatPlayers.Count(o => o.Team == 2);
				int botsT1 = bots.Count(o => o.Team == 1);
				int botsT2 = bots.Count(o => o.Team == 2);
				int botsAT0 = bots.Count(o => o.Team == 0);

				// Balanced sides with no unassigned bot need no change.
				if (botsAT0 == 0 && playersT1 + botsT1 == botsT2 + playersT2)
				{
					return;
				}

				// Unassigned (team 0) bots are placed first, one per tick, onto the smaller side,
				// or randomly on a tie.
				if (botsAT0 > 0)
				{
					var botAT0 = bots.First(o => o.Team == 0);
					if (playersT1 + botsT1 > playersT2 + botsT2)
					{
						Debug.LogWarning("move zero to two");
						botAT0.SetTeam(2);
					}
					else if (playersT1 + botsT1 < playersT2 + botsT2)
					{
						Debug.LogWarning("move zero to one");
						botAT0.SetTeam(1);
					}
					else
					{
						Debug.LogWarning("move zero to random");
						botAT0.SetTeam(Random.value > 0.5f ? 1 : 2);
					}
				}
				else
				{
					var botFromT1 = bots.FirstOrDefault(o => o.Team == 1);
					var botFromT2 = bots.FirstOrDefault(o => o.Team == 2);

					// Moves one bot from the larger side; with totals 3 against 1, one bot from
					// team 1 joins team 2, giving 2 and 2. Without a bot on the larger side,
					// nothing moves.
					if (playersT1 + botsT1 > playersT2 + botsT2)
					{
						Debug.LogWarning("move one to two");
						if (botFromT1 != null)
							botFromT1.SetTeam(2);
					}
					else if (playersT1 + botsT1 < playersT2 + botsT2)
					{
						Debug.LogWarning("move two to one");
						if (botFromT2 != null)
							botFromT2.SetTeam(1);
					}
				}
			}
		}

		public virtual void AddBot()
		{
			string name = string.Empty;
			if (Main.Instance.IsOfflineMode)
			{
				name = "Bot " + GetNextNameId;
			}
			else
			{
				// Picks a random name not used by a current bot; once every name is taken,
				// `FirstOrDefault` leaves `name` null.
				name = this.botNames
					.Except(this.Players.Select(p => p.NickName))
					.OrderBy(o => Random.value)
					.FirstOrDefault();
			}

			ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
			// Bot level follows the local character's level, and each armor and weapon slot is
			// filled from the room's Elo.
			properties.Add("LVL", CharacterData.Instance.Level);

			foreach (ArmorSlotEnum armorType in Helper.GetEnumValues<ArmorSlotEnum>())
			{
				properties.Add(
					PropertyEnum.Armor(armorType),
					CombatBot.MakeArmor(armorType, this.photonClient.CurrentRoom.Elo));
			}
			foreach (WeaponSlotEnum weaponSlot in Helper.GetActualWeaponSlots())
			{
				properties.Add(
					PropertyEnum.Weapon(weaponSlot),
					CombatBot.MakeWeapon(weaponSlot,this.photonClient.CurrentRoom.Elo));
			}

			this.photonClient.AddNpc<CombatBot>(name, properties);
		}


		public void RemoveBot()
		{
			// Removes the first NPC in the room's player enumeration.
			this.photonClient.RemoveNpc(this.Players.FirstOrDefault());
		}

		public override void Service()
		{
			base.Service();
		}
	}
}
