// Conquest: the level's flags are captured by standing near them alone; each owned flag scores its team a point a second.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class ConquestRoom : GameRoom
    {
        /// <summary>
        /// Measured in world units from each player to the flag; converting to Vector2 drops z.
        /// </summary>
        private const float CaptureRadius = 2f;
        /// <summary>
        /// Seconds of uncontested presence needed to move a flag's progress from 0 to 1; losing
        /// progress takes just as long.
        /// </summary>
        private const float CaptureTime = 3f;

        public ConquestRoom(string roomName, RoomOptions options) : base(roomName, options)
        {
            // Empty until LoadLevel collects the flags of the loaded level.
            Flags = new List<CaptureFlagInfo>();
        }

        public List<CaptureFlagInfo> Flags { get; private set; }

        // Indexed by team; team 0 (no team) scores nothing.
        public int[] ScoreTeam
        {
            // A new array on every read, built from the room properties TS1 and TS2, both 0 until
            // first set.
            get { return new[] { 0, GetCustomProperty<int>("TS1", 0), GetCustomProperty<int>("TS2", 0) }; }
        }

        public override void LoadLevel()
        {
            base.LoadLevel();
            // The position of each flag in this list is the i in its room property "F"+i, so every
            // client must find the flags in the same order.
            Flags = Level.Instance.GetComponentsInChildren<CaptureFlagInfo>().ToList();
            // Every flag starts neutral; Service restores the real owners from the room properties
            // on its first pass.
            foreach (CaptureFlagInfo flag in Flags)
                flag.SetSide(SideEnum.None, 0);
            Main.Instance.Data.Set("conquest_panel_state", true);
        }

        public override void Service(float delta)
        {
            base.Service(delta);
            if (GameStatus != GameStatusEnum.Started)
                return;
            int localTeam = Client.LocalPlayer.Team;
            for (int i = 0; i < Flags.Count; i++)
            {
                CaptureFlagInfo flag = Flags[i];
                // Ownership lives in the room property, which only the master client writes; each
                // client updates the flag's look when the property differs.
                int owner = GetCustomProperty<int>("F" + i, 0);
                if (flag.Team != owner)
                    flag.SetSide(GetSide(owner, localTeam), owner);
                // The distinct teams with living players in range; players with team 0 never
                // count.
                List<int> teams = GamePlayers.Where(p => p.Alive && p.Team > 0 && Vector2.Distance(p.Position, flag.transform.position) < CaptureRadius)
                    .Select(p => p.Team).Distinct().ToList();
                // Progress grows only when exactly one team is present and it is not the owner; an
                // empty, contested or owner-held flag loses progress. At delta 0.5 s progress
                // rises by about 0.167 a frame, so it fills after 3 s.
                if (teams.Count == 1 && teams[0] != owner)
                {
                    flag.Progress = Mathf.Clamp01(flag.Progress + delta / CaptureTime);
                    flag.SetProgressSide(GetSide(teams[0], localTeam));
                    // Progress is counted on every client, but only the master client writes the
                    // new owner; the others see it through the property on a later frame.
                    if (flag.Progress >= 1f && LoadBalancingClient.LocalPlayer.IsMasterClient)
                        SetCustomProperty("F" + i, teams[0]);
                }
                else if (flag.Progress > 0)
                {
                    flag.Progress = Mathf.Max(0, flag.Progress - delta / CaptureTime);
                    flag.SetProgress();
                }
            }
            int[] score = ScoreTeam;
            // Local team 2 gives enemy 1, anything else gives enemy 2; 3 - enemyTeam is then the
            // other team, so local team 1 shows [score[2], score[1]].
            int enemyTeam = localTeam == (int)TeamEnum.Team2 ? 1 : 2;
            Main.Instance.Data.Set("teams_score_text", new[] { score[enemyTeam].ToString(), score[3 - enemyTeam].ToString() });
            // Neutral flags are white, flags of the local team blue, all others red.
            Main.Instance.Data.Set("team_mark_colors", Flags.Select(f => f.Team == 0 ? Color.white : f.Team == localTeam ? Color.blue : Color.red).ToArray());
        }

        /// <summary>
        /// Runs every second; only the master client adds to the scores, so each point is counted
        /// once.
        /// </summary>
        [TimersManager.Timer(1f)]
        private void ScoreFlags()
        {
            if (GameStatus != GameStatusEnum.Started || LoadBalancingClient == null || !LoadBalancingClient.LocalPlayer.IsMasterClient)
                return;
            for (int team = 1; team <= 2; team++)
            {
                // The Where overload with an index gives i, so each flag is matched to its own
                // "F"+i property.
                int owned = Flags.Where((f, i) => GetCustomProperty<int>("F" + i, 0) == team).Count();
                // Adds one point per owned flag: a team holding 2 flags gets +2 every second.
                if (owned > 0)
                    SetCustomProperty("TS" + team, ScoreTeam[team] + owned);
            }
        }

        private static SideEnum GetSide(int team, int localTeam)
        {
            return team == 0 ? SideEnum.None : team == localTeam ? SideEnum.Ally : SideEnum.Enemy;
        }

        protected override void FillScore(EndGameStat stat)
        {
            int[] score = ScoreTeam;
            // Team 0 is mapped to 0, so players without a team can be looked up; every player's
            // realScore is the total of their team.
            stat.teamScore = new Dictionary<int, int> { { 0, 0 }, { 1, score[1] }, { 2, score[2] } };
            foreach (EndGamePlayerStat player in stat.players)
                player.realScore = stat.teamScore[player.team];
        }
    }
}
