/*
 * Holds a league and division pair with rewards, and maps it to and from a flat ladder index.
 * Division III is the lowest step of each league.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class LadderScore
	{
		readonly string[] divisions = new string[] { "", "I", "II", "III" };

		public LadderScore()
		{
		}

		public int League { get; set; }
		public int Division { get; set; }
		public int SoftReward { get; set; }
		public int HardReward { get; set; }

		public int Index
		{
			get
			{
				return (League - 1) * RatingInfo.LADDER_DIVISIONS + (RatingInfo.LADDER_DIVISIONS - Division);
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

		public static LadderScore FromIndex(int index)
		{
			return new LadderScore()
			{
				League = index / RatingInfo.LADDER_DIVISIONS + 1,
				Division = RatingInfo.LADDER_DIVISIONS - index % RatingInfo.LADDER_DIVISIONS
			};
		}
	}
}
