/*
 * Plain data holders for an end-of-match summary. EndGameStat holds match-wide results and the
 * local player's kills, level, experience, Elo and rewards. Each player has an EndGamePlayerStat
 * row in players.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class EndGamePlayerStat
    {
        public int place;
        public string nickname;
        public int score;
        public int realScore;
        public int team;
        public float scoreChangeTime;
        public bool isBot;
        /// <summary>
        /// This is nullable, so a player row can carry no Elo value at all.
        /// </summary>
        public float? elo;
        public Sprite avatar;
        public int keys;
        public float eloChange;
    }

    public class EndGameStat
    {
        public List<EndGamePlayerStat> players;
        public EndGamePlayerStat localPlayer;
        public GameRoom.GameTypeEnum gameType;
        public bool isOfflineMode;
        public Dictionary<int, int> teamScore;
        public string roomName;
        public float roomElo;
        public string mapKey;
        public bool isMaster;
        public int kills;
        public int deaths;
        public int assists;
        public int headshots;
        public int killstreak;
        public int newLevel;
        public int newExp;
        public float newElo;
        public int expChange;
        public int hardEloReward;
        public int softEloReward;
    }
}
