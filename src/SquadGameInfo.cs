/*
 * Describes a pending squad game: its type, map, master nickname, chat channel and invited
 * players. IsMaster compares the master name with the local nickname. The two lookups search the
 * loaded stuff lists and return null when no entry matches, which SquadManager checks before use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    [System.Serializable]
    public class SquadGameInfo
    {
        public SquadGameInfo() {
            Players = new List<SquadPlayerInfo>();
        }

        public GameRoom.GameTypeEnum GameType {get;set;}
        public string MapKey {get;set;}
        public string Master {get;set;}
        public string ChannelName {get;set;}
        public List<SquadPlayerInfo> Players {get;set;}

        public bool IsMaster {
            get
            {
                return Master == CharacterData.Instance.Nickname;
            }
        }

        public Map GetMap()
        {
            return StuffManager.Instance.Maps.FirstOrDefault(m => m.Key == MapKey);
        }

        public GameTypeInfo GetGameType()
        {
            return StuffManager.Instance.GameTypes.FirstOrDefault(o => o.Type == GameType);
        }

        public override string ToString()
        {
            return Helper.ToStringFull(this) + Helper.ToStringCustom<SquadPlayerInfo>(Players, ", ");
        }
    }
}
