/*
 * The constructor sets the defaults: match length from Options.LevelDuration (300 or 60 seconds),
 * open at start, and the default lobby. GetRoomOptions copies the game type, map, end time and
 * open flag, adds the creator's level and Elo and a random Hash, and marks which keys the lobby's
 * room lists can see.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace DalriVex.FlatArmy
{
    // What a new game room is made with; GetRoomOptions turns it into the room properties GameRoom and EnterGameState read.
    public class RoomSettings
    {
        public GameRoom.GameTypeEnum GameType { get; set; }
        public List<string> AvailabeMaps { get; set; }
        public bool IsRandomMap { get; set; }
        public string MapKey { get; set; }
        // Seconds the match lasts.
        public int Duration { get; set; }
        public bool IsOpenAtStart { get; set; }
        public SquadPlayerInfo[] ExpectedFriends { get; set; }
        public TypedLobby Lobby { get; set; }

        public RoomSettings()
        {
            AvailabeMaps = new List<string>();
            Duration = Options.LevelDuration;
            IsOpenAtStart = true;
            Lobby = TypedLobby.Default;
        }

        public RoomOptions GetRoomOptions()
        {
            var props = new Hashtable();
            props["GameType"] = (int)GameType;
            props["MapKey"] = MapKey;
            // In server time, as GameRoom takes the server delta off again.
            props["EndTime"] = (DateTime.UtcNow + WebClient.Instance.ServerDeltaTime).AddSeconds(Duration).Ticks;
            props["Opened"] = IsOpenAtStart;
            props["Level"] = CharacterData.Instance.Level;
            props["Elo"] = (float)CharacterData.Instance.Rating.Elo;
            props["Hash"] = UnityEngine.Random.Range(0, int.MaxValue);
            // EF is added only when friends are expected; neither it nor Hash is in the lobby list
            // below, so only players in the room see them.
            if (ExpectedFriends != null)
                props["EF"] = ExpectedFriends;

            var options = new RoomOptions();
            // The cast keeps only the low byte, so the constant must stay at most 255.
            options.MaxPlayers = (byte)Constants.maxPlayersInRoom;
            options.CustomRoomProperties = props;
            options.CustomRoomPropertiesForLobby = new[] { "GameType", "MapKey", "EndTime", "Opened", "Level", "Elo" };
            return options;
        }
    }
}
