/*
 * Derives a ladder position from Elo. Each LADDER_STEP points is one division step, with three
 * divisions per league and six leagues, and division III is the lowest in each league. Elo is held
 * as a ProtectedFloat. Next moves up one step and gives null at the top.
 */
using System;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class RatingInfo
    {
        public const int LADDER_STEP = 500;
        public const int LADDER_DIVISIONS = 3;
        public const int LADDER_LEAGUES = 6;
        /// <summary>
        /// 500 * 6 * 3 = 9000, the Elo of the first step past the last division.
        /// </summary>
        public const int LADDER_MAX_ELO = LADDER_STEP * LADDER_LEAGUES * LADDER_DIVISIONS;

		readonly string[] divisions = new string[] { "", "I", "II", "III" };

        public RatingInfo(float elo)
        {
            Elo = elo;
        }
        
        public RatingInfo()
            :this(0f)
        {
        }

        public int League { get { return (int)Elo / LADDER_STEP / LADDER_DIVISIONS + 1; } }
        public int Division 
        {
            get
            {
                // For Elo 1700 the index is 3. League is 3 / 3 + 1 = 2 and Division is 3 - 0 = 3,
                // which is league 2, division III.
                int index = (int)Elo / LADDER_STEP;
                return LADDER_DIVISIONS - index%LADDER_DIVISIONS;
            }
        }

        public ProtectedFloat Elo { get; set; }
        public string EloFormated
        {
            get
            {
                return Mathf.RoundToInt(Elo).ToString();
            }
        }

        public Sprite Icon
        {
            get
            {
                return Resources.Load<Sprite>("Textures/divisions/" + League + "_" + Division);
            }
        }

        public string RankName
        {
            get
            {
                return L._("league_" + League) + " " + divisions[Division];
            }
        }

        public RatingInfo Next
        {
            get
            {
                var next = FromIndex(Index + 1);
                // Index 17, at Elo 8500, is the last step. Its next step would sit at 9000, so
                // null is returned.
                if(next.Elo >= LADDER_MAX_ELO)
                    return null;
                return next;
            }
        }

        public int Index
        {
            get
            {
                return (this.League - 1) * RatingInfo.LADDER_DIVISIONS + (RatingInfo.LADDER_DIVISIONS - this.Division);
            }
        }
        
        public static RatingInfo FromIndex(int index)
        {
            // The Elo produced sits exactly at the lower bound of that step.
            return new RatingInfo(LADDER_STEP * index);
        }
	}
}
