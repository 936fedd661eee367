/*
 * Holds one squad member's nickname, status, team and level, with a timestamp used for staleness
 * checks.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class SquadPlayerInfo
    {
        public string Nickname {get;set;}
        public SquadPlayerStatusEnum Status {get;set;}
        public int Team {get;set;}
        public int Level {get;set;}

        /// <summary>
        /// Becomes true once more than 3 seconds pass after SetUpdateTime: set at 10.0, it is timed
        /// out at 13.5.
        /// </summary>
        public bool IsTimedOut {
            get {
                return Time.time - lastUpdateTime > 3f;
            }
        }

        private float lastUpdateTime;

        public void SetUpdateTime() {
            lastUpdateTime = Time.time;
        }

        public override string ToString()
        {
            return string.Format("{0} : {1}, {2}", Nickname, Status, Team);
        }
    }
}
