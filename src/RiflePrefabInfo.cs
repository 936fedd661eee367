/*
 * Fires a rifle shot: after the base fire sound, takes one free bullet for BulletId from the pool
 * and launches it.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class RiflePrefabInfo : GunPrefabInfo
	{
		public RiflePrefabInfo()
		{
		}
		
		public override void Shoot(Vector2 position, Vector2 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod)
		{
			base.Shoot(position, direction, shooter, instance, damageMod);
			
			var bullet = BulletPool.Instance.GetFreeBullet<Bullet>(BulletId);
			bullet.Set(position, direction, shooter, instance, damageMod);
		}
	}
}
