/*
 * Drives a melee weapon's swipe effect and its hit. SetDuration starts a countdown, and Update
 * turns it into a 0..1 fraction that shows the swipe renderer and the particle emission while it
 * is strictly between 0 and 1. Shoot hits everything on the player, ragdoll and trash layers
 * within a fixed radius.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class MeleePrefabInfo : WeaponPrefabInfo
	{
		public GameObject SwipePrefab;
		
		public MeleePrefabInfo()
		{
		}
		
		public GameObject EffectInstance {get;set;}
		
		float durationTime;
		float durationProgress;
		
		/// <summary>
		/// Setting both fields to the full duration makes the fraction start at 1, so the effect
		/// stays hidden until the first countdown tick.
		/// </summary>
		public void SetDuration(float duration)
		{
			durationTime = duration;
			durationProgress = duration;
		}
		
		Renderer effect;
		
		protected override void Awake()
		{
			base.Awake();
			
			// An unassigned SwipePrefab falls back to the prefab loaded from Effects/leafs.
			if (SwipePrefab == null)
			{
				SwipePrefab = Resources.Load("Effects/leafs") as GameObject;
			}
		}
		
		protected override void Update()
		{
			base.Update();
			
			// The fraction is remaining time over total time: with a 0.5 s duration, after 0.2 s
			// the remaining time is 0.3, the fraction is 0.6 and the shader gets _progress 0.4.
			var progress = Mathf.Clamp01(durationProgress / durationTime);
			
			if (EffectInstance != null && effect == null)
			{
				// The renderer is looked up once, from the child named swipe, and cached for later
				// frames.
				effect = EffectInstance.transform.FindChild("swipe").GetComponent<Renderer>();
			}
			
			if (effect != null)
			{
				effect.enabled = progress > 0f && progress < 1f;
				
				// The countdown only advances while the swipe renderer is known, and the particle
				// emission below follows the same timer.
				durationProgress -= Time.deltaTime;
				effect.material.SetFloat("_progress", 1f - progress);
			}

			if (EffectInstance != null)
			{
				var particleSystem = EffectInstance.GetComponent<ParticleSystem>();
				if (particleSystem != null)
				{
					var e = particleSystem.emission;
					e.enabled = progress > 0f && progress < 1f;
				}
			}
		}
		
		public override void Shoot(Vector2 position, Vector2 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod)
		{
			base.Shoot(position, direction, shooter, instance, damageMod);
			
			float attackRadius = 1.3f;
			// The 2D position becomes a sphere centre at z = 0.
			var colliders = Physics.OverlapSphere(position, attackRadius, Helper.GetLayerMask(LayerEnum.Player, LayerEnum.Ragdoll, LayerEnum.Trash));
			foreach (var col in colliders)
			{
				var body = col.gameObject.GetComponent<Rigidbody>();
				if (Helper.IsOnLayer(col.transform.gameObject, LayerEnum.Player))
				{
					// The shooter's own object, objects without a DamageBody and players that
					// CanHitBy rejects are skipped.
					if (shooter.GameObject == col.transform.gameObject) continue;
					
					var damageBody = col.transform.GetComponent<DamageBody>();
					if (damageBody == null) continue;
					if (!damageBody.Player.CanHitBy(shooter, false)) continue;
					
					var hitInfo = new DamageHitInfo();
					hitInfo.LocalPoint = Vector3.up;
					hitInfo.Velocity = direction;
					hitInfo.PlayerEffectPrefab = PlayerEffectPrefab;
					
					// The item's base damage scaled by the shooter's damage modifier.
					damageBody.Player.TakeDamage(shooter, transform.position, instance.Item.Damage * damageMod, instance.Item.StuffWeapon.DamageType, instance.Item.StuffId, hitInfo);
				}
				else if (Helper.IsOnLayer(col.transform.gameObject, LayerEnum.Trash))
				{
					// Trash and ragdoll bodies get an impulse of ten times the attack direction
					// and take no damage.
					if (body != null)
						body.AddForce(direction * 10f, ForceMode.Impulse);
				}
				else if (Helper.IsOnLayer(col.transform.gameObject, LayerEnum.Ragdoll))
				{
					if (body != null)
						body.AddForce(direction * 10f, ForceMode.Impulse);
				}
			}
		}
	}
}
