/*
 * Base for weapon prefabs. It holds the fire sounds and hit effect prefabs, records the renderers
 * with their materials at Awake, and plays a random fire sound in Shoot, which subclasses call
 * first before adding their own hit logic.
 */
using UnityEngine;
using UniLinq;

namespace DalriVex.FlatArmy
{
	public abstract class WeaponPrefabInfo : MonoBehaviour
	{
		public AudioClip[] FireSounds;
		
		public GameObject WallEffectPrefab;
		public GameObject PlayerEffectPrefab;
		
		public class RendererSettings
		{
			public Renderer Renderer {get;set;}
			public Material Material {get;set;}
		}
		
		protected WeaponPrefabInfo()
		{
		}
		
		public System.Collections.Generic.List<RendererSettings> Renderers {get;set;}
		
		
		protected virtual void Awake()
		{
			// Each renderer is stored with the shared material it has at Awake time.
			Renderers = new System.Collections.Generic.List<RendererSettings>(transform.GetComponentsInChildren<Renderer>().Select(o => new RendererSettings(){
				Renderer = o,
				Material = o.sharedMaterial
			}));
			
			Renderers.Add(new RendererSettings(){
				Renderer = GetComponent<Renderer>(),
				Material = GetComponent<Renderer>().sharedMaterial
			});
		}
		
		protected virtual void Update()
		{
		}
		
		public virtual void Shoot(Vector2 position, Vector2 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod)
		{
			// The sound plays at the instance's Info object, and only while that object is active
			// in the hierarchy.
			if (instance != null && instance.Info != null && instance.Info.gameObject.activeInHierarchy)
			{
				EffectManager.PlayWorldSoundClip(instance.Info.gameObject, Helper.GetRandomValue(instance.Info.FireSounds), 1f, false);
			}
		}
	}
}
