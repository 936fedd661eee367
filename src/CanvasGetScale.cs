/*
 * Exposes the scale factor of this object's canvas through a static instance assigned in Awake, so
 * the last one to awaken is the one exposed.
 */
namespace DalriVex.FlatArmy
{
	using UnityEngine.UI;
	using UnityEngine;

	public class CanvasGetScale : MonoBehaviour
	{
		public static CanvasGetScale Instance { get; set; }
		public float ScaleFactor { get { return GetComponent<Canvas>().scaleFactor; } }
		
		private void Awake()
		{
			Instance = this;
		}
	}
	
}
