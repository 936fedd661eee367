using DalriVex.FlatArmy;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	/// <summary>
	/// Scene references on a character prefab that CreateSkin reads, for example its Animator.
	/// </summary>
	public class PrefabInfo : MonoBehaviour
	{
		public Animation Animator;

		public SkinnedMeshRenderer[] BodySkinRenderers;

		public Jetpack[] Jetpacks;
		public GameObject RespawnEffect;

		public EffectHolder[] Effects;

		public Material EnemyTeamMaterial;
		public GameObject EnemyTeamMarker;
	}
}
