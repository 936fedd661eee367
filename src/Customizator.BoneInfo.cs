/*
 * Serializable bundle of one bone's transform, rigidbody, collider and joint, all assigned in the
 * inspector. StartRagdoll switches those parts from posed to physics-driven.
 */
using System;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	[Serializable]
	public class BoneInfo
	{	
		// Unity hides automatic property in editor, so we need manual field with attribute
		[SerializeField]
		private string name;
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}

		[SerializeField]
		private Transform transform;
		public Transform Transform {
			get {
				return this.transform;
			}
			set {
				this.transform = value;
			}
		}

		[SerializeField]
		private Rigidbody rigidbody;
		public Rigidbody Rigidbody {
			get {
				return this.rigidbody;
			}
			set {
				this.rigidbody = value;
			}
		}

		[SerializeField]
		private Collider collider;
		public Collider Collider {
			get {
				return this.collider;
			}
			set {
				this.collider = value;
			}
		}

		[SerializeField]
		private Joint joint;
		public Joint Joint {
			get {
				return this.joint;
			}
			set {
				this.joint = value;
			}
		}

		/// <summary>
		/// The bone's Transform must already hold its final pose, because the joint anchor is
		/// derived from it. A joint needs a connectedBody, or reading its transform throws.
		/// </summary>
		public void StartRagdoll(bool weakBones) {
			if (this.Rigidbody != null) {
				this.Rigidbody.velocity = Vector2.zero;
				this.Rigidbody.ResetInertiaTensor();
				this.Rigidbody.useGravity = true;
				this.Rigidbody.isKinematic = false;
				// The body is reset to rest, made dynamic with gravity, then put to sleep, so it
				// stays still until a contact or force wakes it.
				this.Rigidbody.Sleep();
			}

			if (this.Collider != null) {
				this.Collider.enabled = true;
			}

			if (this.Joint != null) {
				this.Joint.autoConfigureConnectedAnchor = false;
				this.Joint.anchor = Vector3.zero;

				Quaternion connectedBodyRotation = this.Joint.connectedBody.transform.rotation;
				Vector3 connectedBodyPos = this.Joint.connectedBody.transform.position;
				Vector3 anchorPos = this.Transform.position;
				// Gives the bone's world position relative to the connected body, rotated into
				// that body's frame; the result is then scaled by 5.0f.
				Vector3 anchorDir = Quaternion.Inverse(connectedBodyRotation) * (anchorPos - connectedBodyPos);
				
				this.Joint.connectedAnchor = anchorDir * 5.0f;
				this.Joint.enablePreprocessing = false;

				// With blood on and weak bones, any break threshold under 1000 drops to 0.1: a
				// breakForce of 500 becomes 0.1, while 1500 is kept. With blood off, both
				// thresholds are infinite, so the joint never breaks.
				if (Options.IsBloodEnabled) {
					if (weakBones) {
						if (this.Joint.breakForce < 1000.0f) {
							this.Joint.breakForce = 0.1f;
						}

						if (this.Joint.breakTorque < 1000.0f) {
							this.Joint.breakTorque = 0.1f;
						}
					}
				} else {
					this.Joint.breakForce = Mathf.Infinity;
					this.Joint.breakTorque = Mathf.Infinity;
				}
			}
		}
	}
}
