/*
 * Loads textures and sounds from Resources once and caches them by name in static dictionaries
 * shared by all callers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	/// <summary>
	/// Static game objects
	/// </summary>
	public class Loader
	{
		public Loader ()
		{

		}

		private static Dictionary<string, Texture2D> allTextures = new Dictionary<string, Texture2D> ();
		private static Dictionary<string, AudioClip> allSounds = new Dictionary<string, AudioClip> ();

		public static Texture2D GetTexture(string name)
		{
			Texture2D texture = null;
			if (!allTextures.TryGetValue(name, out texture))
			{
				texture = Resources.Load("Textures/" + name, typeof(Texture2D)) as Texture2D;
				// A missing texture falls back to Textures/default unless the name is empty. The
				// result is cached even when null, so the load is not retried.
				if (texture == null && name != string.Empty) 
				{
					texture = Resources.Load("Textures/default", typeof(Texture2D)) as Texture2D;
				}
				allTextures[name] = texture;
			}
			return texture;
		}

		public static AudioClip GetSound(string name)
		{
			AudioClip clip = null;
			if (!allSounds.TryGetValue(name, out clip))
			{
				clip = Resources.Load("Sounds/" + name, typeof(AudioClip)) as AudioClip;
				// Null clips are cached too, and sounds have no default fallback.
				allSounds[name] = clip;
			}
			return clip;
		}
	}
}
