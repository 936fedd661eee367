/*
 * Pairs a bone of the animated skeleton (Origin) with the same-named bone of a ragdoll copy
 * (Ragdoll).
 */
using System;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class Bone
	{
		public Bone(BoneInfo origin, BoneInfo ragdoll) {
			this.Origin = origin;
			this.Ragdoll = ragdoll;
		}

		public BoneInfo Origin {
			get;
			set;
		}
		
		public BoneInfo Ragdoll {
			get;
			set;
		}

		public override string ToString() {
			return String.Format("[Bone] Origin: {0}, Ragdoll: {1}", this.Origin.Name, this.Ragdoll.Name);
		}
	}
}
