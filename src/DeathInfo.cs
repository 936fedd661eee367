/*
 * Carries the facts of one kill: victim, killer, assisting players, damage type, body part hit,
 * direction and a weapon id. Assisters starts as an empty list, not null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class DeathInfo
	{
		public DeathInfo()
		{
			Assisters = new List<BasePlayer>();
		}

		public GamePlayer Victim { get; set; }

		public BasePlayer Killer { get; set; }

		public IEnumerable<BasePlayer> Assisters { get; set; }

		public DamageTypeEnum DamageType { get; set; }

		public BodyPartEnum BodyPart { get; set; }

		public Vector3 Direction { get; set; }

		public int StuffWeaponId { get; set; }
	}
}
