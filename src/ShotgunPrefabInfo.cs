/*
 * Fires a shotgun spread. The pellet count comes from the weapon's Custom value, and each pellet
 * gets a seeded random angle and speed inside a cone that widens as accuracy falls.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class ShotgunPrefabInfo : GunPrefabInfo
	{
		public ShotgunPrefabInfo()
		{
		}
		
		public override void Shoot(Vector2 position, Vector2 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod)
		{
			base.Shoot(position, direction, shooter, instance, damageMod);
			
			int bulletCount = (int)instance.Item.StuffWeapon.Custom;
			
			float accuracy = instance.Item.AccuracyModifierTotal;
			var player = shooter as GamePlayer;
			if (player != null && Extentions.HasFlag(player.ActivePerks, PerkTypeEnum.LowRecoil))
				accuracy = Mathf.Clamp01(accuracy + player.Perks[PerkTypeEnum.LowRecoil].Power1);
			
			// Maps accuracy to a spread factor from 0.1 at accuracy 1 to 0.6 at accuracy 0:
			// accuracy 0.6 gives 0.1 + 0.4 * 0.5 = 0.3, which is a 12 degree spread.
			accuracy = 0.1f + Mathf.Clamp01(1f - accuracy) * 0.5f;
			float spreadAngle = accuracy * Mathf.Deg2Rad * 40;
			
			var normalizedDir = direction.normalized;
			var pelletVelocities = new System.Collections.Generic.List<Vector3>();
			
			// The seed is built from direction and position, so identical shot inputs give
			// identical pellet patterns.
			var seed = (int)((normalizedDir.x * normalizedDir.y + position.x * position.y) * 10000f % int.MaxValue);
			var normal = Vector3.Cross(normalizedDir, Vector3.forward).normalized;
			var random = new System.Random(seed);
			for (int i = 0; i < bulletCount; ++i)
			{
				// Rolls lie in [-1, 0.999]; a negative angle makes RotateTowards turn away from
				// normal, which spreads pellets to both sides.
				var angleRoll = random.Next(-1000, 1000) / 1000f;
				var speedRoll = random.Next(-1000, 1000) / 1000f;
				var cone = Vector3.RotateTowards(normalizedDir,
					normal,
					spreadAngle * angleRoll, 1f)
					.normalized;
				// Speed varies by at most 20% of the spread factor, for example from 0.94 to 1.06
				// at a factor of 0.3.
				var pelletVelocity = cone * (1f - speedRoll * 0.2f * accuracy);
				pelletVelocities.Add(pelletVelocity);
			}
			
			foreach (var vel in pelletVelocities)
			{
				var bullet = BulletPool.Instance.GetFreeBullet<Bullet>(BulletId);
				bullet.Set(position, vel, shooter, instance, damageMod);
			}
		}
	}
}
