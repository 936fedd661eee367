/*
 * Runs the screen after a match. Enter expects a GameRoom in args[0], records its hashed name,
 * disables the shop and back buttons and applies the room's combat stats to CharacterData. A
 * player still needing registration goes straight to the rewards view; everyone else first sees
 * end-game stats and sends reward analytics. Button events lead to HangarState, RegistrationState
 * or LoadDataState, and Exit reports the combat for registered players, restores the UI flags and
 * leaves the Photon room.
 */
namespace DalriVex.FlatArmy
{
    using FSM;
    using DalriVex.Center;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    internal class RewardState : State
    {
        public RewardState()
        {
        }

        public override string Enter(string prevState, params object[] args)
        {
            Debug.Log("--------- RewardState ---------");
            base.Data = Main.Instance.Data;
            // args[0] must be a GameRoom; with anything else the cast yields null and the call
            // throws.
            base.Data.Set("last_game_room", (args[0] as GameRoom).GetHashedName());
            base.Data.Set("show_top_panel", true);
            // Each result starts with an empty reward list; Exit sends whatever this key holds by
            // then.
            base.Data.Set("last_rewards", new List<IRewardItem>());
            base.Data.Set(ButtonControl.GetEnabledKey("shop"), false);
            base.Data.Set(ButtonControl.GetEnabledKey("back"), false);
            base.Data.EventManager.Invoke("clear_end_game_stats", this);
            SGAnalytics.LogScreen("Reward");
            EndGameStat combatStats = (args[0] as GameRoom).GetCombatStats();
            // Players still needing registration skip the stats view and all analytics and see
            // rewards at once, though their combat stats are still applied.
            if (CharacterData.Instance.TutorialNeedRegistration)
            {
                base.Data.Set("show_end_game_stats", false);
                base.Data.Set("show_rewards", true);
                base.Data.Set("update_end_game_stats", CharacterData.Instance.ApplyCombatStats(combatStats));
                return string.Empty;
            }
            base.Data.Set("show_end_game_stats", true);
            base.Data.Set("show_rewards", false);
            // With no players in the stats there is nothing to show, so Enter returns HangarState
            // at once.
            if (combatStats.players.Count == 0)
            {
                Debug.LogWarning("Empty game stats. return to hangar");
                return "HangarState";
            }
            // Counts players whose isBot is false; a room of 3 humans and 5 bots sends 3.
            SGAnalytics.LogEvent("Network", "Endgame", "HumansInRoom", (long)(from o in combatStats.players
                                                                               where !o.isBot
                                                                               select o).Count<EndGamePlayerStat>());
            // The dimensions are set again before each of the three reward events, each time with
            // the last game type and map.
            SGAnalytics.NextCallCustomDimensions = new SGAnalytics.CustomDimension[]
            {
                    new SGAnalytics.CustomDimension(3, Main.Instance.Data.GetString("last_game_type")), 
                    new SGAnalytics.CustomDimension(4, Main.Instance.Data.GetString("last_map"))
            };
            SGAnalytics.LogEvent("Rewards", "GotKeys", string.Empty, (long)combatStats.localPlayer.keys);
            SGAnalytics.NextCallCustomDimensions = new SGAnalytics.CustomDimension[]
            {
                    new SGAnalytics.CustomDimension(3, Main.Instance.Data.GetString("last_game_type")), 
                    new SGAnalytics.CustomDimension(4, Main.Instance.Data.GetString("last_map"))
            };
            SGAnalytics.LogEvent("Rewards", "GotScore", string.Empty, (long)combatStats.localPlayer.score);
            SGAnalytics.NextCallCustomDimensions = new SGAnalytics.CustomDimension[]
            {
                    new SGAnalytics.CustomDimension(3, Main.Instance.Data.GetString("last_game_type")), 
                    new SGAnalytics.CustomDimension(4, Main.Instance.Data.GetString("last_map"))
            };
            SGAnalytics.LogEvent("Rewards", "GotElo", string.Empty, (long)combatStats.localPlayer.eloChange);
            // The value stored here is what Exit later reports to the server.
            base.Data.Set("update_end_game_stats", CharacterData.Instance.ApplyCombatStats(combatStats));
            return base.Enter(prevState, args);
        }

        public override string Event(string name, params object[] args)
        {
            // A message box with id fatal sends the flow back to LoadDataState to load again.
            if ((name == "messagebox_closed") && (args[0].ToString() == "fatal"))
            {
                Main.Instance.Data.Set("close_scene_loader_fader", true);
                return "LoadDataState";
            }
            // Checked before the general exit case below, since reward_exit_button matches both; a
            // player still needing registration goes to registration instead of the hangar.
            if ((name == "reward_exit_button") && CharacterData.Instance.TutorialNeedRegistration)
            {
                return "RegistrationState";
            }
            if ((name == "reward_exit_button") || (name == "stats_exit_button"))
            {
                Main.Instance.Data.Set("close_scene_loader_fader", true);
                return "HangarState";
            }
            // Switches the view from stats to rewards without leaving this state.
            if (name == "get_reward_button")
            {
                base.Data.Set("show_end_game_stats", false);
                base.Data.Set("show_rewards", true);
            }
            return base.Event(name, args);
        }

        /// <summary>
        /// Reads update_end_game_stats and last_rewards before they are cleared below, so the
        /// report has to stay first. Players still needing registration are not reported. The rest
        /// undoes the UI flags Enter set and leaves the Photon room.
        /// </summary>
        public override string Exit(string nextState, params object[] args)
        {
            if (!CharacterData.Instance.TutorialNeedRegistration)
            {
                WebClient.ReportCombat(base.Data.Get<EndGameStat>("update_end_game_stats"), base.Data.Get<List<IRewardItem>>("last_rewards"));
            }
            base.Data.Set("update_end_game_stats", null);
            base.Data.Set(ButtonControl.GetEnabledKey("shop"), true);
            base.Data.Set(ButtonControl.GetEnabledKey("back"), true);
            base.Data.Set("show_end_game_stats", false);
            base.Data.Set("show_top_panel", false);
            base.Data.Set("show_rewards", false);
            Main.Instance.PhotonClient.OpLeaveRoom();
            return base.Exit(nextState, args);
        }

        public static class Events
        {
            public const string ClearEndGameStats = "clear_end_game_stats";
            public const string GetRewardButton = "get_reward_button";
            public const string RewardExitButton = "reward_exit_button";
            public const string StatsExitButton = "stats_exit_button";
        }

        public static class Fields
        {
            public const string EndGameStats = "update_end_game_stats";
            public const string LastGameRoomName = "last_game_room";
            public const string LastRewards = "last_rewards";
            public const string ShowEndGameStats = "show_end_game_stats";
            public const string ShowRewards = "show_rewards";
            public const string ShowTopPanel = "show_top_panel";
        }
    }
}
