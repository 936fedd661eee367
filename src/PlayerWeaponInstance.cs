/*
 * Pairs an owned weapon item with its prefab info.
 */
namespace DalriVex.FlatArmy
{
	public class PlayerWeaponInstance
	{
		public PlayerWeaponInstance()
		{

		}

		public WeaponItem Item { get; set; }

		public WeaponPrefabInfo Info { get; set; }
	}
}
