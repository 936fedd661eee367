/*
 * Inspector references on a character prefab: animation, body skin renderers, jetpacks, respawn
 * effect, effect sets and the enemy-team material and marker. CreateSkin reads Animator from it.
 */
using DalriVex.FlatArmy;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class PrefabInfo : MonoBehaviour
	{
		public Animation Animator;

		public System.Collections.Generic.List<SkinnedMeshRenderer> BodySkinRenderers;

		public System.Collections.Generic.List<Jetpack> Jetpacks;
		public GameObject RespawnEffect;

		public EffectHolder[] Effects;

		public Material EnemyTeamMaterial;
		public GameObject EnemyTeamMarker;
	}
}
