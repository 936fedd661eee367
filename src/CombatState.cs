/*
 * Runs the in-match game state: it wires network callbacks on Enter, drives two step-by-step paths
 * (a connection check and the respawn countdown) from a periodic timer, and unwires them on Exit.
 * Join-room callbacks and the start_respawn_process event both restart the respawn path, and
 * pressing the respawn button cancels both paths and respawns the local player. Service runs a
 * ping watchdog that first flags a connection problem and freezes movement, then disconnects.
 * Message-box results for the leave and fatal windows send the machine back to HangarState.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using ExitGames.Client.Photon.LoadBalancing;

using DalriVex.FSM;
using DalriVex.Center;

namespace DalriVex.FlatArmy
{
	class CombatState : State
	{
		public static class Events
		{
			public const string SelectWeapon = "celect_weapon";
			public const string StartRespawnProcess = "start_respawn_process";
			public const string LeaveCombatButton = "open_exit_window";
			public const string RunCombatEnemyKillStrike = "combat_kill_strike";
			public const string RunCombatKillEvent = "combat_kill_event";
			public const string OpenLeaderboardFull = "open_leaderboard_full";
			public const string OpenLeaderboardPartial = "open_leaderboard_partial";
			public const string OnChangeLeaderBoard = "change_leader_board_status";
			public const string ShowKillerInfoBanner = "show_killer_banner_info";
			public const string OnLevelLoaded = "on_level_loaded";
			public const string LeaveMessage = "leave";
		}

		public static class Fields
		{
			public const string PlayerArmorProgress = "player_armor_progress";
			public const string PlayerHealthProgress = "player_health_progress";
			public const string PlayerGrenades = "player_grenades";
			public const string PlayerHeatProgress = "player_heat_progress";
			public const string SelectedWeapon = "SelectedWeapon";

			public const string RespawnButton = "respawn_btn";
			public const string RespawnPanelState = "weapon_select_panel_state";

			public const string PlayerArmor = "player_armor_value";
			public const string PlayerHealth = "player_health_value";
			public const string PlayerJoined = "player_joined_to_room";
		}

		private ContinuesPath pathRespawn;
		private ContinuesPath pathCheckConnectionNotEstablished;

		private int fps;
		private float maxPingTime;
		private float pingWarningTime;

		private bool cachedLocalLoopOn;

		/// <summary>
		/// Round-trip samples taken by CollectPing; their mean is reported once on Exit.
		/// </summary>
		private List<float> pings = new List<float>();

		public CombatState()
			: base()
		{

		}

		/// <summary>
		/// Handlers are added here and removed in Exit, so each entry adds exactly one subscription
		/// instead of stacking them across matches.
		/// </summary>
		public override string Enter(string prevState, params object[] args)
		{
			Debug.Log("--------- CombatState ---------");

			Data = Main.Instance.Data;
			Data.Set("debug_info", string.Empty);
			Data.Set(ButtonControl.GetEnabledKey(Fields.RespawnButton), false);

			pings = new List<float>();

			Main.Instance.PhotonClient.OnDisconnect += OnDisconnect;
			Main.Instance.PhotonClient.OnJoinRoom += OnJoinRoom;

			//check connection established
			pathCheckConnectionNotEstablished = new ContinuesPath();

			// Waits while p.DeltaF is under 15; if the client reaches Joined first, the path is
			// dropped and Wait is returned so the disconnect step below never runs.
			pathCheckConnectionNotEstablished.Add(p =>
				{
					if (Main.Instance.PhotonClient.State == ClientState.Joined)
					{
						pathCheckConnectionNotEstablished = null;
						return Statuses.Wait;
					}
					else if (p.DeltaF < 15)
					{
						return Statuses.Wait;
					}

					return Statuses.Next;
				});

			// Reached only when p.DeltaF hits 15 without a join; in offline mode nothing is shown.
			pathCheckConnectionNotEstablished.Add(() =>
				{
					if (!Main.Instance.IsOfflineMode)
						OnDisconnect();
				});

			return base.Enter(prevState, args);
		}

		private void OnJoinRoom()
		{
			// Starts the respawn path with no delay, so the panel appears as soon as the room is
			// joined.
			Main.Instance.Data.Set("close_scene_loader_fader", false);
			PathRespawn();
		}

        private void OnDisconnect()
        {
            Main.Instance.Data.Set("close_scene_loader_fader", false);
            // The "fatal" window id is what Event matches when the box closes, which returns the
            // machine to HangarState.
            Main.Send("messagebox_show", this, MessageContent.GetWindow("fatal", L._("network_is_disconnected"), "ok"));
        }

		public override string Exit(string nextState, params object[] args)
		{
			// Average throws on an empty list, so a match with no ping samples logs nothing.
			if (pings.Count > 0)
				SGAnalytics.LogEvent("Network", "CombatAveragePing", (long)pings.Average());

			pathRespawn = null;
			Main.Instance.PhotonClient.OnDisconnect -= OnDisconnect;
			Main.Instance.PhotonClient.OnJoinRoom -= OnJoinRoom;

			return base.Exit(nextState, args);
		}

		[TimersManager.Timer(10f, false)]
		private void CollectPing()
		{
			pings.Add(Main.Instance.PhotonClient.loadBalancingPeer.RoundTripTime);
			UnityEngine.Debug.LogFormat("[CombatState]PING RoundTripTime: {0}, RoundTripTimeVariance: {1}",
										Main.Instance.PhotonClient.loadBalancingPeer.RoundTripTime,
										Main.Instance.PhotonClient.loadBalancingPeer.RoundTripTimeVariance);
		}
		
		[TimersManager.Timer(5.0f, true)]
		private void RunOpenPartialLeaderBoard()
		{
			Main.Send(CombatState.Events.OpenLeaderboardPartial, this);
		}

		[TimersManager.Timer(1.0f, false)]
		private void CacheLocalLoop()
		{
			cachedLocalLoopOn = Main.Instance.PhotonClient.IsLocalLoopOn;
		}

		public override string Event(string name, params object[] args)
		{
			if (name == "change_leader_board")
				Main.Send(CombatState.Events.OnChangeLeaderBoard, this);

			// Nulling both paths stops the countdown and the 30-unit AFK step, so pressing the
			// button cannot later trigger the AFK leave.
			if (name == Fields.RespawnButton)
			{
                pathRespawn = null;
                pathCheckConnectionNotEstablished = null;

				Data.Set(ButtonControl.GetEnabledKey(Fields.RespawnButton), false);
				Data.Set(Fields.RespawnPanelState, false);

				Main.Instance.PhotonClient.LocalPlayer.DoRespawn();
			}

			// Leaves the room only when a client and room exist, then sets the fader flag before
			// switching to HangarState.
			if (name == "messagebox_closed" && args[0].ToString() == "leave" && (int)args[1] == 0)
			{
                if (Main.Instance.PhotonClient != null && Main.Instance.PhotonClient.CurrentRoom != null)
                {
                    Main.Instance.PhotonClient.OpLeaveRoom();
                    Main.Instance.PhotonClient.CurrentRoom.OnLeaveGame();
                }
                
				Main.Instance.Data.Set("close_scene_loader_fader", true);

				return "HangarState";
			}

            if (name == "messagebox_closed" && args[0].ToString() == "fatal")
            {
                Main.Instance.Data.Set("close_scene_loader_fader", true);

                return "HangarState";
            }

			// The leave-box check must come before the plain "back" branch; otherwise back would
			// reopen the leave window instead of closing it.
			if (name == "back" && Main.Instance.Data.GetString("current_messagebox_id") == "leave")
			{
				Main.Send("messagebox_button_NO_closed", this);
			}
			else if (name == CombatState.Events.LeaveCombatButton)
			{
				Main.Send("messagebox_show", this, MessageContent.GetWindow("leave", L._("leaving_game"), new[] { "yes", "no" }));
			}
			else if (name == "back")
			{
				// Main.Send routes this back into Event, where the LeaveCombatButton branch shows
				// the leave window.
				Main.Send(CombatState.Events.LeaveCombatButton, this);
			}

			if (name == Events.StartRespawnProcess)
				PathRespawn(1f);

			return base.Event(name, args);
		}


		[TimersManager.Timer(0.1f, false)]
		public void UpdatePaths()
		{
			if (pathRespawn != null)
				pathRespawn.Update();

			if (pathCheckConnectionNotEstablished != null)
				pathCheckConnectionNotEstablished.Update();
		}

		[TimersManager.Timer(1.0f, false)]
		public void UpdateDebugInfo()
		{
			if (Debug.isDebugBuild || Options.IsServerTest)
				Data.Set("debug_info", string.Format("FPS: {0}\nPING: {1}\nVARIANCE: {2}",
													  Mathf.FloorToInt(fps), 
													  Main.Instance.PhotonClient.loadBalancingPeer.RoundTripTime, 
						                              Main.Instance.PhotonClient.loadBalancingPeer.RoundTripTimeVariance));
			// fps counts Service calls between runs of this method, so resetting here makes the
			// displayed value a per-interval count.
			fps = 0;
		}

		public override void Service()
		{
			base.Service();
			fps++;

			if (!Main.Instance.IsOfflineMode)
			{
				// maxPingTime adds frame time while round-trip time or its variance is over the
				// limit; any good frame resets it to zero, and in that same frame pingWarningTime
				// also resets.
				if (Main.Instance.PhotonClient.loadBalancingPeer.RoundTripTime > Constants.MaxPing || Main.Instance.PhotonClient.loadBalancingPeer.RoundTripTimeVariance > Constants.MaxVariance)
				{
					maxPingTime += Time.deltaTime;
				}
				else
				{
					maxPingTime = 0;
				}

				// The warning clock only runs once bad ping has lasted over 10 seconds; with
				// steady bad ping the player is frozen from about 10 seconds and disconnected at
				// about 20.
				if (maxPingTime > 10f && Main.Instance.PhotonClient.State == ClientState.Joined && !cachedLocalLoopOn)
				{
					pingWarningTime += Time.deltaTime;
				}
				else
				{
					pingWarningTime = 0;
				}

				Data.Set("connection_problem", pingWarningTime > 0);

				if (Soul.Instance != null)
					Soul.Instance.CanMove = pingWarningTime == 0;

				if (pingWarningTime > 10f)
					Main.Instance.PhotonClient.Disconnect();

				if (pingWarningTime > 0) Debug.Log("pingWarningTime " + pingWarningTime);
			}
		}

		/// <summary>
		/// Subtracts Power1 * 100 of the Immortal perk from the base cooldown and clamps at zero;
		/// for example, a cooldown of 10 with Power1 0.05 gives 5.
		/// </summary>
		private float GetRespawnTime()
		{
			float baseRespawnTime = Constants.respawnCooldown;

			if (Main.Instance.PhotonClient.LocalPlayer.ActivePerks.HasFlag(PerkTypeEnum.Immortal))
				baseRespawnTime = Mathf.Max(0f, baseRespawnTime - Main.Instance.PhotonClient.LocalPlayer.Perks[PerkTypeEnum.Immortal].Power1 * 100f);

			return baseRespawnTime;
		}

		/// <summary>
		/// Each call replaces any running respawn path, so the countdown restarts from its first
		/// step.
		/// </summary>
		private void PathRespawn(float delay = 0f)
		{
			pathRespawn = new ContinuesPath();
		
			pathRespawn.Add(p => p.DeltaF > delay ? Statuses.Next : Statuses.Wait);

			pathRespawn.Add(p =>
				{
					Data.Set(ButtonControl.GetEnabledKey(Fields.RespawnButton), false);
					Data.Set(Fields.RespawnPanelState, true);
					return Statuses.Next;
				});

			pathRespawn.Add(p =>
				{
					if (Main.Instance.PhotonClient.CurrentRoom == null)
					{
						return Statuses.Wait;
					}

					// Shows "loading" and waits until the room's game has started and the
					// player_joined_to_room flag is true.
					if (Main.Instance.PhotonClient.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started || Data.GetBool(Fields.PlayerJoined, false) != true)
					{
						Data.Set(ButtonControl.GetTextKey(Fields.RespawnButton), L._("loading"));
						return Statuses.Wait;
					}

					if (p.DeltaF < GetRespawnTime())
					{
						// Rounds up for display: with a respawn time of 5 and p.DeltaF 3.2,
						// floor(1.8) + 1 shows 2, so 0 is never shown while waiting.
						int timeToRespawn = Mathf.FloorToInt(GetRespawnTime() - p.DeltaF) + 1;
						Data.Set(ButtonControl.GetTextKey(Fields.RespawnButton), L._("respawn_in", timeToRespawn));
						return Statuses.Wait;
					}

					Data.Set(ButtonControl.GetTextKey(Fields.RespawnButton), L._("respawn_now"));
					Data.Set(ButtonControl.GetEnabledKey(Fields.RespawnButton), true);

					return Statuses.Next;
				});

			pathRespawn.Add(p =>
				{
					// If the enabled button is not pressed within 30, the player leaves the room;
					// the fatal box then sends the machine to HangarState when closed.
					if (p.DeltaF > 30)
					{
						Main.Instance.PhotonClient.OpLeaveRoom();
						Main.Send("messagebox_show", this, MessageContent.GetWindow("fatal", L._("afk_disconnect"), "ok"));
						return Statuses.Next;
					}

					return Statuses.Wait;
				});
		}
	}
}
