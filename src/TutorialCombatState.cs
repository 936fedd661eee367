/*
 * Runs the offline combat tutorial. Enter prepares tutorial character data and shared flags,
 * starts the client, subscribes to scene-load and room-join callbacks, and loads the scene.
 * OnSceneLoaded then creates a tutorial room, and OnJoinRoom clears the loader fader. Exit removes
 * both callbacks, restores the sticker buttons and leaves the room. Confirming the leave window
 * skips the tutorial, grants its chest rewards and moves on to registration.
 */
using System.Collections.Generic;
using DalriVex.Center;
using UnityEngine.SceneManagement;
using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
	class TutorialCombatState : State
    {
        const string tutorialLevelName = "tutorial_level";
        public static string p3 = "P3_PLACEHOLDER";

        public override string Enter(string prevState, params object[] args)
        {
            UnityEngine.Debug.Log("--------- TutorialCombatState ---------");
            CharacterData.MakeTutorialData();

            // Subscribed before LoadScene so the load is not missed. sceneLoaded is a static
            // event, so Exit must remove the handler or every later scene load would create
            // another room.
            SceneManager.sceneLoaded += OnSceneLoaded;

            Data = Main.Instance.Data;
            // The fader stays closed until OnJoinRoom sets the close_scene_loader_fader key to
            // false.
            Data.Set(CoreComponent.CloseSceneLoaderFader, true);
            Data.Set(JoystickController.WeaponSelectPanelState, false);

            Main.Instance.InitClient();
            Data.Set("selected_online_status", CombatModeEnum.Offline);
            Main.Instance.PhotonClient.OnJoinRoom += OnJoinRoom;

            Data.Set(HudState.Key.DebugInfo, string.Empty);

            SGAnalytics.LogEvent("CombatTutorial", "enter_combat_state");
            // Loads the scene by build index; OnSceneLoaded runs once it has loaded.
            SceneManager.LoadScene(3);
            return base.Enter(prevState, args);
        }

        /// <summary>
        /// Creates an unnamed room for the tutorial map and gametype. Duration int.MaxValue leaves
        /// the match with no practical time limit.
        /// </summary>
        private void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
        {
            // creat room with specific scene and combat rules
            var settings = new RoomSettings();
            settings.MapKey = tutorialLevelName;
            settings.GameType = GameRoom.GameTypeEnum.Tutorial;
            settings.Duration = int.MaxValue;
            Main.Instance.PhotonClient.OpCreateRoom(string.Empty, settings.GetRoomOptions(), settings.Lobby, null);
        }

        private void OnJoinRoom()
        {
            Main.Instance.Data.Set("close_scene_loader_fader", false);
            UnityEngine.Debug.Log("OnJoinRoom");
            SGAnalytics.LogEvent("CombatTutorial", "join_room");
        }

        public override string Exit(string nextState, params object[] args)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;

            Main.Instance.PhotonClient.OnJoinRoom -= OnJoinRoom;
            // Resets every StickerType button to visible with no guide direction, whatever the
            // tutorial left it at.
            foreach (var buttonType in Helper.GetEnumValues<StickerType>())
            {
                Main.Instance.Data.Set(StickerButtonControl.GetVisibleDataname(buttonType), true);
                Main.Instance.Data.Set(StickerButtonControl.GetGuideDataname(buttonType), GuideDirectionEnum.None);
            }
            Main.Instance.PhotonClient.OpLeaveRoom();
            return base.Exit(nextState, args);
        }

        public override string Event(string name, params object[] args)
        {
            switch (name)
            {
                case "back":
                    // Back only acts while the leave window is showing, and then it answers no.
                    if (Main.Instance.Data.GetString("current_messagebox_id") == "leave")
                    {
                        Main.Send("messagebox_button_NO_closed", this);
                    }
                    break;

                case "open_exit_window":
                    Main.Send("messagebox_show", this, 
						MessageContent.GetWindowYesNo("leave", L._("leaving_game")));
                    break;

                case "messagebox_closed":
                    var windowName = args[0].ToString();
                    // A window with id fatal sends the game back to LoadDataState. Confirming
                    // leave with button 0 skips the tutorial.
                    if (windowName == "fatal")
                    {
                        return "LoadDataState";
                    }
                    else if (windowName == "leave" && (int)args[1] == 0)
                    {
                        return OnSkipTutor();
                    }
                    break;
            }
            return base.Event(name, args);
        }

        /// <summary>
        /// Leaves the room if a client and room exist, then builds end-of-game stats with only the
        /// local player. Listing that player in players gives a team count of one. ApplyCombatStats
        /// returns the stats whose keys value sets the number of chest items; for example, 3 keys
        /// grant GetTutorChestItem(0), (1) and (2). Returns RegistrationState.
        /// </summary>
        private string OnSkipTutor()
        {
            if (Main.Instance.PhotonClient != null && Main.Instance.PhotonClient.CurrentRoom != null)
            {
                Main.Instance.PhotonClient.OpLeaveRoom();
                Main.Instance.PhotonClient.CurrentRoom.OnLeaveGame();
            }

            // fake stats for reward
            var endStats = new EndGameStat();
            endStats.gameType = GameRoom.GameTypeEnum.Tutorial;
            endStats.localPlayer = new EndGamePlayerStat();
            endStats.players = new List<EndGamePlayerStat>();
            endStats.players.Add(endStats.localPlayer); // for team count calculation
            endStats = CharacterData.Instance.ApplyCombatStats(endStats);

            for (int i = 0; i < endStats.localPlayer.keys; ++i)
            {
                IRewardItem gift = Balance.GetTutorChestItem(i);
                CharacterData.Instance.AddRewardItem(gift);
            }
            return "RegistrationState";
        }


        public override void Service()
        {
            base.Service();
        }
    }
}
