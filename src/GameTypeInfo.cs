/*
 * Describes a game type for a selector list, with flags for the rewards it grants. Its text is
 * localized from SelectorKey, and its description from SelectorKey plus "_desc".
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class GameTypeInfo : ISelectorItem
	{
		public GameTypeInfo()
		{
		}

		public GameRoom.GameTypeEnum Type{ get; set; }

		public Sprite SelectorIcon { get; set; }

		public string SelectorKey { get; set; }

		public bool GivesExp { get; set; }
		
		public bool GivesElo { get; set; }

		public bool GivesChestsKeys { get; set; }

		public string DisplayText {
			get { 
				return L._(SelectorKey); 
			} 
		}
		
		public string Description {
			get { 
				return L._(SelectorKey + "_desc"); 
			} 
		}
	}
}
