/*
 * Serializable pairing of a body effect type with its material and particle objects.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	[System.Serializable]
	public class EffectHolder
	{
		public BodyEffectEnum Type;
		public Material EffectMaterial;
		public GameObject[] Particles;
	}
}
