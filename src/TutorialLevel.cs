/*
 * Runs a scripted combat tutorial as a `Level`. Every `P…` helper only appends a step to the
 * shared `ContinuesPath`: plain actions, or functions returning `Statuses.Wait` or
 * `Statuses.Next`. `Update` advances the path each frame. `InitMap` queues the opening stages, and
 * `OnBotDie` queues the next ones according to how many tutorial bots have died. Some later stages
 * replace `path` with a new one, which throws away any steps still queued. UI state (message
 * windows, control stickers, skip button) is written through `Main.Instance.Data` keys, and
 * tutorial bots come from a `TutorialBotController`.
 */
using UnityEngine;
using DalriVex.Center;
using DalriVex.FlatArmy;
using DalriVex.FSM;
using UniLinq;
using System;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

namespace DalriVex.FlatArmy
{
	public class TutorialLevel : Level
	{
		#region Variable

		#region Tutorial Obj

		private const string btnSkip = "tutorial_btn_skip";
		private const string message = "tutorial_text_message";
		private const string messageWindowLeft = "tutorial_window_left";
		private const string messageWindowRight = "tutorial_window_right";

		/// <summary>
		/// With true, the third bot death ends the room at once instead of queuing free practice.
		/// </summary>
		private readonly bool TUTORIAL_WITHOUT_PRACTICE = true; // false => all stage, true => without free playing

		#endregion

        private WaypointInfo[] waypoints;

		/// <summary>
		/// The player respawns only at waypoints with this id until `ResetSpawnWayPoints` restores
		/// the normal respawn points.
		/// </summary>
		private int playerSpawnWayPointId = 7;

		private ContinuesPath path;
		/// <summary>
		/// Set by the skip button; `PWaitForSeconds` clears it at the start of each wait, so a
		/// press only shortens the wait in progress.
		/// </summary>
		private bool needSkip;
		private TutorialBotController controller;
		/// <summary>
		/// Counts deaths reported through `OnBotDie` and selects the next stage.
		/// </summary>
		private int numOfDeadBot;

		#endregion

		#region Unity Lifecycle

		public TutorialLevel() { }

		public override void InitMap(Map map)
		{
			base.InitMap(map);
			// The player's spawn is narrowed before any step runs, so the respawn queued in
			// `Greetings` lands at waypoint 7.
			this.SetSpawnWayPoint(playerSpawnWayPointId);

			// These calls only enqueue steps; they run later as `Update` advances the path.
			this.Greetings();
			this.MovementBasics();
			this.ReadyForShooting();

			this.FirstBlood();
		}

		public override void Awake()
		{
			base.Awake();

			// Waypoints are the components on the children of the `waypoints` object, in child
			// order; indices used by `PSetWaypoint` and `PWaitForMove` refer to that order. All
			// start hidden.
			waypoints = transform.FindChild("waypoints").GetChilds().Select(o => o.GetComponent<WaypointInfo>()).ToArray();
			foreach (WaypointInfo item in waypoints)
				item.gameObject.SetActive(false);

			var rifle = CharacterData.Instance.ArmoryInfo.Weapons.FirstOrDefault(o => o.StuffWeapon.DamageType == DamageTypeEnum.Rifle);
			CharacterData.Instance.ArmoryInfo.EquipWeapon(rifle);

			Options.IsBloodEnabled = true;
			// Hides every control sticker and, because the state is false, shows the skip button.
			this.UpdateControls(StickerType.None, false, GuideDirectionEnum.None);
			// `InitMap` appends to this path, so it relies on `Awake` having created it.
			this.path = new ContinuesPath();
		}

		private void Start()
		{
			this.BindChangeField("update_end_game_stats", OnEndGameStatsRecived);

			this.BindEvent(btnSkip, OnSkipButton);

			// Created here, while queued steps use it later, so it exists before any bot step
			// runs.
			this.controller = new TutorialBotController(Main.Instance.PhotonClient);
		}

		private void Update()
		{
			if (path != null)
				this.path.Update();
		}

		private void OnSkipButton()
		{
			needSkip = true;
		}

		private void OnEndGameStatsRecived()
		{
			// Bound in `Start` to the end-game statistics field, so it fires once the room's
			// results arrive.
			SGStoreGameServices.UnlockAchievement("YOUR_TUTORIAL_ACHIEVEMENT_ID", true);
			SGAnalytics.LogEvent("CombatTutorial", "completed");
            Options.IsBloodEnabled = true;
		}

		public override void OnRoomEnd()
		{
			SGAnalytics.LogEvent("CombatTutorial", "training_shooting_done");
			SGAnalytics.LogEvent("CombatTutorial", "end_room_time");
			base.OnRoomEnd();
		}

		#endregion

		private enum GirlPos
		{
			Left,
			Right
		}

		#region Tutorial Flow

		#region Binders

		/// <summary>
		/// The bot death count selects the next block of steps: the first death brings healing and
		/// melee, the second the grenade, the third the ending. Later deaths change nothing.
		/// </summary>
		public void OnBotDie()
		{
			numOfDeadBot++;

			switch (numOfDeadBot)
			{
				case 1: // heal & melee
					this.SearchingHeal();
					this.Healing();
					this.Melee();
					break;
				case 2: // grenade & enemy with cover
					this.SearchingGrenade();
					this.ThrowGrenade();
					break;
				case 3:
					if (TUTORIAL_WITHOUT_PRACTICE)
						this.ForceEndTutorial();
					else
					{
						this.FreePractice();
						this.EndTutorial();
					}
					break;
				default:
					return;
			}
		}

		#endregion

		private void Greetings()
		{
			this.PLogEvent("greetings");
			this.PSetMessage(10, GirlPos.Right);
			this.PWaitForSeconds(2);
			// The player respawns only after the greeting has shown for 2 seconds.
			this.path.Add(() => Main.Instance.PhotonClient.LocalPlayer.DoRespawn());

			this.PHideMessage();
			this.PWaitForSeconds(0.5f);
		}

		private void MovementBasics()
		{
			this.PLogEvent("move_right");
			this.PSetMessage(20, GirlPos.Right);
			this.PInputControl(StickerType.Moving, GuideDirectionEnum.Forward);
			this.PWaitForInput(StickerType.Moving);
			this.PHideMessage();


			this.PSetWaypoint(0);
			this.PWaitForMove(0);
			this.PInputControl(StickerType.Moving, false);
			this.PWaitForSeconds(0.5f);
			this.PLogEvent("move_right_done");
		}

		private void ReadyForShooting()
		{
			this.PLogEvent("sitdown");
			this.PSetMessage(210, GirlPos.Right);
			this.PInputControl(StickerType.Moving, GuideDirectionEnum.Down);
			// Needs a stronger push than the default 0.3, so a slight touch does not count as
			// crouching.
			this.PWaitForInput(StickerType.Moving, 0.85f);
			this.PHideMessage();

			this.PWaitForSeconds(1);
			this.PInputControl(StickerType.Moving, false);
			this.PWaitForSeconds(0.5f);
			this.PLogEvent("sitdown_done");
		}

		private void FirstBlood()
		{
			this.PLogEvent("shoot");

			this.PSetMessage(300, GirlPos.Left);
			this.PInputControl(StickerType.Shooting, GuideDirectionEnum.Forward);
			// -1 hides every waypoint marker.
			this.PSetWaypoint(-1);

			// Adding the bot is queued after the prompt appears, so the enemy shows up with the
			// shooting instruction. It cannot take damage in this step.
			this.path.Add(() =>
			{
				controller.AddBot();
				var bot = controller.LastAdded;
				bot.ManualRespawn(59, 35);
				bot.Shooting = TutorialBot.ShootingAbility.AllowWithCooldown;
				bot.ShootsLimit = 3;
				bot.IsNotTakingDamage = true;
				bot.IsAbleToMove = true;
				bot.ManualMovement(61);
			});
			this.PWaitForInput(StickerType.Shooting, 0.4f);
			this.PHideMessage();
		}

		private void SearchingHeal()
		{
			this.PLogEvent("shoot_done");
			this.PInputControl(StickerType.Shooting, false);
			this.PHideMessage();

			this.PWaitForSeconds(1);
			this.PSetMessage(400, GirlPos.Left);
			this.PWaitForSeconds(3);

			this.PLogEvent("move_up");
			this.PHideMessage();
			// `SearchingHeal` keeps the current path and appends to it, unlike `SearchingGrenade`,
			// which starts a fresh one.
			this.PWaitForSeconds(0.5f);
			this.PSetWaypoint(1);
			this.PSetMessage(410, GirlPos.Right);
			this.PInputControl(StickerType.Moving, GuideDirectionEnum.ForwardUp);
			this.PWaitForInput(StickerType.Moving);
			this.PHideMessage();
			this.PWaitForMove(1);
			this.PHideMessage();
			this.PLogEvent("move_up_done");
		}

		private void Healing()
		{
			this.PLogEvent("heal");
			this.PSetWaypoint(2);
			this.PInputControl(StickerType.Moving, GuideDirectionEnum.Forward);
			this.PWaitForMove(2);
			this.PInputControl(StickerType.Moving, false);
			this.PLogEvent("heal_done");
		}

		private void Melee()
		{
			this.PLogEvent("training_melee");
			this.PSetMessage(500, GirlPos.Left);
			this.PInputControl(StickerType.Moving, false);
			this.PInputControl(StickerType.Shooting, false);
			this.PInputControl(StickerType.Melee, true, GuideDirectionEnum.Melee);
			this.PLogEvent("training_melee_wait");
			this.PWaitForInput(StickerType.Melee);
			this.PHideMessage();
			this.path.Add(() =>
			{
				controller.AddBot();
				var bot = controller.LastAdded;
				bot.ManualRespawn(23, 10);
				bot.Shooting = TutorialBot.ShootingAbility.MeleeOnly;
				bot.ShootsLimit = -1;
				bot.IsNotTakingDamage = true;
				bot.IsAbleToMove = true;
				bot.ManualMovement(21);
			});

			this.PHideMessage();
			this.PWaitForSeconds(2f);
		}

		private void SearchingGrenade()
		{
			// Replacing the path drops whatever was still queued from the heal and melee stages.
			this.path = new ContinuesPath();
			this.PLogEvent("training_melee_done");
			this.PInputControl(StickerType.Melee, false);
			this.PHideMessage();
			this.PWaitForSeconds(1);
			this.PSetWaypoint(3);
			this.PLogEvent("grenade_take");
			this.PSetMessage(600, GirlPos.Right);
			this.PInputControl(StickerType.Moving, GuideDirectionEnum.Forward);
			this.PWaitForInput(StickerType.Moving);
			this.PHideMessage();
			this.PWaitForMove(3);

			this.path.Add(() =>
			{
				controller.AddBot();
				var bot = controller.LastAdded;
				bot.ManualRespawn(29, 10);
				bot.Shooting = TutorialBot.ShootingAbility.Allow;
				bot.ShootsLimit = 8;
				bot.IsNotTakingDamage = true;
				bot.IsAbleToMove = true;
				bot.ManualMovement(27);
			});

			this.path.Add(() =>
			{
				controller.LastAdded.Shooting = TutorialBot.ShootingAbility.Allow;
			});

			this.PInputControl(StickerType.Moving, false);
			this.PInputControl(StickerType.Shooting, false);
			this.PWaitForSeconds(2f); // just look at bot, he shot to cover, wait
			this.PLogEvent("grenade_take_done");
		}

		private void ThrowGrenade()
		{
			this.PLogEvent("grenade_show");
			this.PSetMessage(610, GirlPos.Left);
			this.PSetWaypoint(-1);
			this.PInputControl(StickerType.Grenade, GuideDirectionEnum.Forward);

			this.PTakeGrenade();

			// A threshold of 0.01 counts almost any movement of the grenade stick as a throw.
			this.PWaitForInput(StickerType.Grenade, 0.01f);
			this.PLogEvent("grenade_throw");
			this.PHideMessage();
		}

		private void ForceEndTutorial()
		{
			this.path = new ContinuesPath();
			this.PLogEvent("grenade_throw_done");
			this.PInputControl(StickerType.Grenade, false);
			this.PWaitForSeconds(1);
			this.PSetMessage(120, GirlPos.Right);
			this.PWaitForSeconds(3);
			this.PHideMessage();
			// Setting the room's end time to now ends the round at once. That leads to `OnRoomEnd`
			// and the end-game stats handling.
			this.path.Add(() => { Main.Instance.PhotonClient.CurrentRoom.EndTime = DateTime.UtcNow; });
		}

		private void FreePractice()
		{
			this.path = new ContinuesPath();
            this.PLogEvent("grenade_throw_done");
			this.PHideMessage();
			this.PInputControl(StickerType.Grenade, false);
			this.PWaitForSeconds(1);

			this.PLogEvent("training_shooting");
			this.PSetMessage(700, GirlPos.Right);
			this.PInputControl(StickerType.Moving, true);
			this.PInputControl(StickerType.Shooting, true);
			this.PInputControl(StickerType.Melee, true);
			this.PLogEvent("training_shooting_wait");

			this.path.Add(() =>
			{
				// Restores every normal respawn point before the bots are freed to spawn, shoot
				// and move.
				ResetSpawnWayPoints();
				this.controller.AllowSpawn();
				this.controller.AllowShoot();
				this.controller.AllowMove();
				this.controller.DoRespawn();
			});

			this.PWaitForSeconds(2f); // to remember it
			this.PHideMessage();
		}

		private void EndTutorial()
		{
			this.path.Add(() =>
			{
				// Free practice lasts 40 seconds from when this step runs, not from when it was
				// queued.
				DateTime timeout = DateTime.UtcNow.AddSeconds(40);
				Main.Instance.PhotonClient.CurrentRoom.EndTime = timeout;
			});
        }

		#endregion


        #region Tutorial Instructions

        private void PInputControl(StickerType type, GuideDirectionEnum dir)
		{
			this.PInputControl(type, true, dir);
		}

		/// <summary>
		/// Sticker changes are queued like every other step, so controls appear at their point in
		/// the script instead of immediately.
		/// </summary>
		private void PInputControl(StickerType type, bool state, GuideDirectionEnum dir = GuideDirectionEnum.None)
		{
			this.path.Add(() =>
			{
				this.UpdateControls(type, state, dir);
			});
		}

		private void PWaitForInput(StickerType inputType, float magnitude = 0.3f)
		{
			// Waits until the named input's vector length exceeds `magnitude`; for example, a
			// stick push of 0.5 passes the default 0.3 but not 0.85.
			this.path.Add(() => InGameInputControl.Instance.Vectors[inputType].magnitude > magnitude ? Statuses.Next : Statuses.Wait);
		}

		private void PWaitForSeconds(float duration)
		{
			this.path.Add(() => { needSkip = false; });
			// With skip pressed, the wait ends once `p.DeltaF` exceeds 0.5, even if `duration` is
			// longer; otherwise it holds while `p.DeltaF` is below `duration`.
			this.path.Add((p) => needSkip && p.DeltaF > 0.5f ? Statuses.Next : p.DeltaF < duration ? Statuses.Wait : Statuses.Next);
		}

		private void PLogEvent(string desc)
		{
			this.path.Add(() =>
			{
				SGAnalytics.LogEvent("CombatTutorial", desc);
			});
		}

		private void PSetWaypoint(int to)
		{
			this.path.Add(() =>
			{
				// Hides every marker, then shows the requested one, so at most one waypoint is
				// visible at a time.
				this.waypoints.ToList().ForEach(o => o.gameObject.SetActive(false));
				if (to >= 0)
					waypoints[to].gameObject.SetActive(true);
			});
		}

		private void PWaitForMove(int current)
		{
			this.path.Add((p) =>
			{
				if (IsReachWaypoint(waypoints[current]))
				{
					// Hides the inner marker object rather than the `WaypointInfo` object that
					// `PSetWaypoint` toggles.
					waypoints[current].waypoint.SetActive(false);
					return Statuses.Next;
				}
				return Statuses.Wait;
			});
		}

		private void PSetMessage(int id, GirlPos pos)
		{
			this.path.Add(() =>
			{
				// Both windows are cleared before the text changes. The text comes from a
				// localization key built from `id` (300 gives `tutorial_phrase_300`), and only the
				// window on the chosen side is shown.
				Main.Instance.Data.Set(TutorialLevel.messageWindowLeft, false);
				Main.Instance.Data.Set(TutorialLevel.messageWindowRight, false);

				Main.Instance.Data.Set(TutorialLevel.message, L._("tutorial_phrase_" + id));

				switch (pos)
				{
					case GirlPos.Left:
						Main.Instance.Data.Set(TutorialLevel.messageWindowLeft, true);
						break;
					case GirlPos.Right:
						Main.Instance.Data.Set(TutorialLevel.messageWindowRight, true);
						break;
				}
			});
		}

		private void PHideMessage()
		{
			this.path.Add(() =>
			{
				Main.Instance.Data.Set(TutorialLevel.messageWindowLeft, false);
				Main.Instance.Data.Set(TutorialLevel.messageWindowRight, false);
			});
		}

		private void PTakeGrenade()
		{
			this.path.Add((p) =>
			{
				// Gives the player exactly one grenade and passes straight on.
				Main.Instance.PhotonClient.LocalPlayer.Grenades = 1;
				return Statuses.Next;
			});
		}

		#endregion

		private void UpdateControls(StickerType type, bool state, GuideDirectionEnum dir)
		{
			// The skip button is visible exactly when the sticker being updated is hidden.
			Main.Instance.Data.Set(ButtonControl.GetVisibleKey(btnSkip), !state);
			// `None` applies the state and guide to every sticker type at once.
			if (type == StickerType.None)
			{
				foreach (var btn in Helper.GetEnumValues<StickerType>())
				{
					Main.Instance.Data.Set(StickerButtonControl.GetVisibleDataname(btn), state);
					Main.Instance.Data.Set(StickerButtonControl.GetGuideDataname(btn), dir);
				}
			}
			else
			{
				Main.Instance.Data.Set(StickerButtonControl.GetVisibleDataname(type), state);
				Main.Instance.Data.Set(StickerButtonControl.GetGuideDataname(type), dir);
			}
		}

		private bool IsReachWaypoint(WaypointInfo info)
		{
			// The waypoint is flattened to 2D. Arrival means being within 0.5 units of it, and
			// without a client or local player the step keeps waiting.
			var point = (Vector2)info.waypoint.transform.position;

			if (Main.Instance.PhotonClient == null 
                || Main.Instance.PhotonClient.LocalPlayer == null)
                return false;

            return Vector3.Distance(Main.Instance.PhotonClient.LocalPlayer.Position, point) < 0.5f;
		}

		#region Waypoints Routine

		private void SetSpawnWayPoint(int spawnWayPointId) 
		{
			// Keeps only the positions of waypoints with the given id; any other id yields an
			// empty array.
			this.respawnPoints = LevelMapInfo.WayPoints
				.Where(wp => wp.Id == spawnWayPointId)
				.Select(wp => wp.Position)
				.ToArray();
		}

		private void ResetSpawnWayPoints() 
		{
			this.respawnPoints = LevelMapInfo.WayPoints
				.Where(wp => wp.IsRespawnPoint)
				.Select(wp => wp.Position)
				.ToArray();
		}

		#endregion
	}

	#region Temp help class

	class WaypointInfo : MonoBehaviour
	{
		/// <summary>
		/// Arrival marker under this waypoint; `PWaitForMove` hides it once the player reaches it.
		/// </summary>
		public GameObject waypoint;
	}

	#endregion
}
