/*
 * When a physics joint on this object breaks, every listed fracture piece is enabled and
 * OnJointBreakEvent is raised with this object's world position.
 */
using System;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class BodyRagdoll : MonoBehaviour
	{
		public MeatObject[] fractures;
		
		private System.Action<Vector3> _onJointBreakEvent;
		public event System.Action<Vector3> OnJointBreakEvent {
			add { _onJointBreakEvent += value; }
			remove { _onJointBreakEvent -= value; }
		}

		void OnJointBreak(float breakForce)
		{
			foreach (var frac in this.fractures) {
				frac.Enable();
			}

			if (_onJointBreakEvent != null) {
				_onJointBreakEvent(this.transform.position);
			}
		}
	}
}
