/*
 * Moves the game from the menu into a match. On entry it loads the combat scene. When that scene
 * finishes loading, it builds room settings from the chosen game type, the player's level and the
 * selected map, then creates a room offline or joins or creates one online. Online rooms are
 * filtered by flags, game type, allowed maps and time left, then ranked by how close their level
 * and Elo are to the player's. Success moves the parent machine to CombatState, and no usable map
 * or a failed online room creation moves it to HangarState.
 */
using System;
using System.Linq;
using DalriVex.Center;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DalriVex.FlatArmy {
	/// <summary>
    /// State to start combat
    /// If select random map, select map depend game type ...  
    /// Load scene map to prepare environment
    /// </summary>
	internal class EnterGameState : FSM.State
	{
		/// <summary>
		/// The scene index to combat 
		/// </summary> 
		protected const int combatSceneIndex = 3;

		/// <summary>
		/// Entering to the State
		/// </summary>
		public override string Enter(string prevState, params object[] args)
		{ 
			Debug.Log("--------- EnterGameState ---------");

			Data = Main.Instance.Data;

			// The handler is subscribed before the load starts so that OnSceneLoaded runs when it
			// completes. Exit removes it so repeated entries don't stack handlers.
			SceneManager.sceneLoaded += OnSceneLoaded;

			// The online path sets this same flag back to false when room creation fails.
			Main.Instance.Data.Set("close_scene_loader_fader", true);
			SceneManager.LoadScene(combatSceneIndex);

			return base.Enter(prevState, args);
		}

		/// <summary>
		/// Exiting the state
		/// </summary>
		public override string Exit(string nextState, params object[] args)
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			return base.Exit(nextState, args);
		}

        /// <summary>
        /// When map scene loaded
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
        	// Scenes with any other build index that finish loading while this state is active are
        	// ignored.
        	if (scene.buildIndex == combatSceneIndex){
        		JoinToCustomRoom();
        	}
        }


		/// <summary>
		/// Returns null when no map qualifies. Otherwise it fills in the game type, the allowed map
		/// keys and one chosen map key.
		/// </summary>
		public static RoomSettings GetRoomSettings()
		{
			RoomSettings roomsettings = new RoomSettings();

			var gametypeInfo = Main.Instance.Data.Get<GameTypeInfo>("mission_gametype", null);

			if (gametypeInfo != null)
			{
				roomsettings.GameType = gametypeInfo.Type;
			}
			else
			{
				Debug.LogError("Game type not selected");
				roomsettings.GameType = GameRoom.GameTypeEnum.Deathmatch;
			}

			int playerLevel = CharacterData.Instance.Level;

			// A map qualifies only if it is enabled, unlocked at the player's level, not the
			// "random" placeholder and valid for the game type.
			roomsettings.AvailabeMaps = StuffManager.Instance.Maps
				.Where(w=>!w.Disabled && w.MinLevel <= playerLevel && w.Key != "random")
				.Where(o => o.IsValidGameType(roomsettings.GameType))
				.Select(o => o.Key)
				.ToList();

			if (roomsettings.AvailabeMaps.Count == 0)
			{
				Debug.LogError("Not found any AvailabeMaps");
				SGAnalytics.LogError("[EnterGameState] Not found any AvailabeMaps");
				return null;
			}

			Map selectedMap = Main.Instance.Data.Get<Map>("current_selected_map");

			// A missing selection, an explicit "random" selection, or a selection that is locked
			// or disabled for this game type each fall back to a random pick. Ordering by
			// Random.value shuffles the list, and First takes one key.
			if (selectedMap == null || selectedMap.Key == "random" || !roomsettings.AvailabeMaps.Contains(selectedMap.Key))
			{
				roomsettings.IsRandomMap = true;
				roomsettings.MapKey = roomsettings.AvailabeMaps.OrderBy(m => UnityEngine.Random.value).First();
			}
			else
			{
				roomsettings.MapKey = selectedMap.Key;
			}

			return roomsettings;
		}


		protected void JoinToCustomRoom()
		{
			var roomsettings = GetRoomSettings();

			if (roomsettings == null) {
				//return to menu
				Parent.ChangeState("HangarState");
				return;
			}

			if (Main.Instance.IsOfflineMode)
			{
				OfflineConnect(roomsettings);
			}
			else if (!OnlineConnect(roomsettings))
			{
				// A room that could not be created has already sent the game back to the hangar.
				return;
			}

			// This is reached after the offline path, or after an online join or a successful
			// online create.
			LogScreenCombat(roomsettings);
			Parent.ChangeState("CombatState");
		}


		protected void LogScreenCombat(RoomSettings roomsettings)
		{
			Data.Set("last_game_type", roomsettings.GameType.ToString());
			Data.Set("last_map", roomsettings.MapKey);


			// Defaults to Online when no status has been stored.
			CombatModeEnum combatMode = Data.Get<CombatModeEnum>("selected_online_status", CombatModeEnum.Online);
			SGAnalytics.NextCallCustomDimensions = new[]
			{
				new SGAnalytics.CustomDimension(5, ((int)Options.StickersType).ToString()),
				new SGAnalytics.CustomDimension(6, ((int)combatMode).ToString()),
				new SGAnalytics.CustomDimension(3, roomsettings.GameType.ToString()),
				new SGAnalytics.CustomDimension(4, roomsettings.MapKey)
			};
			SGAnalytics.LogScreen("Combat");
		}

		private void OfflineConnect(RoomSettings roomsettings)
		{
			Main.Instance.PhotonClient.OpCreateRoom(string.Empty, roomsettings.GetRoomOptions(), roomsettings.Lobby);
		}
		private bool OnlineConnect(RoomSettings roomsettings)
		{
			Debug.Log("Total rooms count: " + Main.Instance.PhotonClient.RoomInfoList.Count);

			// The query runs only when it is enumerated. The casts throw if a room lacks the
			// Opened, GameType or MapKey property, or stores it as another type.
			var roomsFilteredByConditions = Main.Instance.PhotonClient.RoomInfoList
				.Where(r => r.Value.IsOpen
							&& r.Value.IsVisible
							&& (bool)r.Value.CustomProperties["Opened"] 
							&& (int)r.Value.CustomProperties["GameType"] == (int)roomsettings.GameType 
							&& roomsettings.AvailabeMaps.Contains(r.Value.CustomProperties["MapKey"].ToString()));

			foreach (var room in Main.Instance.PhotonClient.RoomInfoList)
			{
				var msg = string.Format("Room: '{0}' {1}, {2}, {4}/{3} players, {5}", 
				                        room.Value.Name,
				                        !room.Value.IsVisible ? "hidden" : "visible", 
				                        !room.Value.IsOpen ? "closed" : "open", 
				                        room.Value.MaxPlayers, 
				                        room.Value.PlayerCount,  
				                        (GameRoom.GameTypeEnum)(int)room.Value.CustomProperties["GameType"]
				                       );
				Debug.LogWarning("room in lobby: " + msg);
			}

			roomsFilteredByConditions = roomsFilteredByConditions.Where(o => IsValidEndTime(o.Value));

			// With a random map, a room on any available map will do. With a chosen map, only
			// rooms on that map are kept.
			if (!roomsettings.IsRandomMap)
			{
				roomsFilteredByConditions = roomsFilteredByConditions.Where(r => r.Value.CustomProperties["MapKey"].ToString() == roomsettings.MapKey);
			}

			var orderByroomList = roomsFilteredByConditions
				.Select(o => new {score = GetRoomScore(o.Value.CustomProperties), room = o})
				.OrderBy(o => o.score);


			// Scores lie between 0 and 1, and rooms are tried lowest first. A score of 1 means a
			// level gap of 2 or more, an Elo-only gap of 500 or more, or no level or Elo data, so
			// such rooms are never joined.
			var suitableRoom = orderByroomList.FirstOrDefault(o => o.score < 1);

			if (suitableRoom != null)
			{
				// The room's map replaces the chosen key so the analytics log the map actually
				// played.
				roomsettings.MapKey = suitableRoom.room.Value.CustomProperties["MapKey"].ToString();
				Main.Instance.PhotonClient.OpJoinRoom(suitableRoom.room.Key);
			}
			else
			{
				Debug.Log("No suitable room, creating new one...");

				if (Main.Instance.PhotonClient.OpCreateRoom(string.Empty, roomsettings.GetRoomOptions(), roomsettings.Lobby))
				{
					Debug.LogFormat("Room created with elo {0}", CharacterData.Instance.Rating.Elo);
				}
				else
				{
					Debug.LogWarning("Create new room fail");
					Main.Instance.Data.Set("close_scene_loader_fader", false);
					Parent.ChangeState("HangarState");
					return false;
				}
			}
			return true;
		}



		protected bool IsValidEndTime(ExitGames.Client.Photon.LoadBalancing.RoomInfo info)
		{
			if (info.CustomProperties["EndTime"] == null)
			{
				return true;
			}

			// EndTime is read as DateTime ticks and compared with UtcNow.
			DateTime endTime = new DateTime((long)info.CustomProperties["EndTime"]);

			var seconds = (float)(endTime - DateTime.UtcNow).TotalSeconds;
			// A room must have more than 30 seconds left, but less than a full LevelDuration. For
			// example, with LevelDuration 300, a room ending in 20 seconds is rejected.
			return seconds > 30 && seconds < Options.LevelDuration;
		}

		public static float GetRoomScoreDelta(ExitGames.Client.Photon.Hashtable properties)
		{
			if (properties.ContainsKey("Level") && properties.ContainsKey("Elo"))
			{
				int roomLevel = (int)properties["Level"];
				float roomElo = (float)properties["Elo"];

				// For example, with room Elo 1300 and player Elo 1000, the Elo delta is 0.6. Room
				// level 5 against player level 4 gives a level delta of 0.5, and the average is
				// 0.55. Room level 7 gives a level delta of 1.5, clamped to 1, which is returned
				// alone.
				float elo_delta = UnityEngine.Mathf.Clamp((roomElo - CharacterData.Instance.Rating.Elo) / 500.0f, -1f, 1f);
				float level_delta = UnityEngine.Mathf.Clamp((roomLevel - CharacterData.Instance.Level) / 2.0f, -1f, 1f);

				if (level_delta > -1 && level_delta < 1)
				{
					return (elo_delta + level_delta) / 2.0f;
				}
				else
				{
					return level_delta;
				}
			}
			else if (properties.ContainsKey("Level"))
			{
				int roomLevel = (int)properties["Level"];

				return UnityEngine.Mathf.Clamp((roomLevel - CharacterData.Instance.Level) / 2.0f, -1f, 1f);
			}
			else if (properties.ContainsKey("Elo"))
			{
				float roomElo = (float)properties["Elo"];

				return UnityEngine.Mathf.Clamp((roomElo - CharacterData.Instance.Rating.Elo) / 500.0f, -1f, 1f);
			}

			// A room with neither Level nor Elo scores 1, which the online search treats as
			// unsuitable.
			return 1;
		}

		public static float GetRoomScore(ExitGames.Client.Photon.Hashtable properties)
		{
			return UnityEngine.Mathf.Abs(GetRoomScoreDelta(properties));
		}
    }
}
