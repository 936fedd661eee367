/*
 * Drives one character skin. CreateSkin clones the skeleton prefab, adds this component and keeps
 * a ragdoll clone under it as a template. Armor and weapons are fitted onto both the skeleton and
 * that template, so later ragdoll copies share the look. RagdollSwap(false) clones the template
 * into ragdollInstance and pairs its bones with the skeleton's by name. RagdollSwap(true) copies
 * the pose onto the ragdoll, starts its physics, detaches it and hides the skeleton. CreateSkin
 * must come before any other call, and RagdollSwap(false) before RagdollSwap(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	public class Customizator : MonoBehaviour
	{
		public Animation Animator {
			get;
			set;
		}

		public WeaponSlotEnum CurrentWeaponType {
			get;
			set;
		}

		private Dictionary<ArmorSlotEnum, ArmorItem> armors;
		/// <summary>
		/// Empty armor slots hold null and are filtered out.
		/// </summary>
		public IEnumerable<ArmorItem> Armors {
			get {
				return this.armors.Values.Where(a => a != null);
			}
		}

		/// <summary>
		/// Weapon slots start as null containers, which SwapGun skips until EquipGun fills them.
		/// </summary>
		private Dictionary<WeaponSlotEnum, GunContainer> weapons;
		public IEnumerable<WeaponItem> Weapons {
			get {
				return this.weapons.Values.Where(a => a != null).Select(w => w.Weapon);
			}
		}

		/// <summary>
		/// Holds a slot's weapon and every GameObject made for it. A successful EquipGun adds two:
		/// one on the ragdoll template and one on the skeleton.
		/// </summary>
		public class GunContainer
		{
			public GunContainer() {
				this.Instances = new List<GameObject>();
			}

			public List<GameObject> Instances {
				get;
				set;
			}

			public WeaponItem Weapon {
				get;
				set;
			}
		}

		protected List<Bone> bones;

		protected RagdollPrefabInfo ragdollInstance;
		
		protected RagdollPrefabInfo ragdollPrefab;
		protected RagdollPrefabInfo skeletInstance;

		protected WeaponSlotEnum currentWeaponSlot;

		protected List<string> armorMeat;
		protected List<string> legsMeat;
		
		/// <summary>
		/// ragdollInstance exists only after LoadBones, so this member, RagdollHead and Body throw
		/// until RagdollSwap(false) has run.
		/// </summary>
		public List<Rigidbody> GetRagdollRigidbodies() {
			return this.ragdollInstance.GetAllRigidbodies();
		}

		public Transform RagdollHead {
			get {
				return this.ragdollInstance.HeadBone;
			}
		}

		public Transform Body {
			get {
				return this.ragdollInstance.BodyBone;
			}
		}

		/// <summary>
		/// Every listed slot is added with a null value, so indexing by slot never throws a
		/// missing-key error and GetEquippedArmor returns null for an empty slot.
		/// </summary>
		void Awake()
		{
			this.armors = new Dictionary<ArmorSlotEnum, ArmorItem>();
			this.weapons = new Dictionary<WeaponSlotEnum, GunContainer>();

			// Add slots into dictionary
			foreach(ArmorSlotEnum slot in Helper.GetEnumValues<ArmorSlotEnum>()) {
				this.armors.Add(slot, null);
			}
			
			foreach(WeaponSlotEnum slot in Helper.GetActualWeaponSlots()) {
				this.weapons.Add(slot, null);
			}

			this.armorMeat = new List<string>();
			// These meat paths are relative to the model root; on the ragdoll they lie under
			// radical_model.
			this.armorMeat.Add("zero/bedro/flat/spline/L_hand/r_cut_meat_hand_u_2");
			this.armorMeat.Add("zero/bedro/flat/spline/L_hand/l_hand_break/r_cut_meat_hand_d_2");
			this.armorMeat.Add("zero/bedro/flat/spline/R_hand_1/r_cut_meat_hand_u");
			this.armorMeat.Add("zero/bedro/flat/spline/R_hand_1/r_hand_break/r_cut_meat_hand_d");

			this.legsMeat = new List<string>();
			this.legsMeat.Add("zero/bedro/L_foot/r_cut_meat_u_2");
			this.legsMeat.Add("zero/bedro/L_foot/l_foot_break/r_cut_meat_d_2");
			this.legsMeat.Add("zero/bedro/R_foot_1/r_cut_meat_u");
			this.legsMeat.Add("zero/bedro/R_foot_1/r_foot_break/r_cut_meat_d");
		}

		public WeaponItem GetEquippedWeapon(WeaponSlotEnum slot) {
			return (this.weapons[slot] != null) ? this.weapons[slot].Weapon : null;
		}

		public ArmorItem GetEquippedArmor(ArmorSlotEnum slot) {
			return this.armors[slot];
		}

		/// <summary>
		/// The item is recorded in its slot even when its prefab is missing, so GetEquippedArmor
		/// still reports it. Meshes go onto both the skeleton and the ragdoll template, and meat
		/// goes onto the template only.
		/// </summary>
		public void EquipNewArmor(ArmorItem item) {
			this.armors[item.StuffArmor.Slot] = item;
			if (item.Prefab == null) {
				Debug.LogError("Can't load prefab for " + item.StuffArmor.Key);
				DalriVex.Center.SGAnalytics.LogError("[Customizator] Can't load prefab for " + item.StuffArmor.Key, false);
				return;
			}

			this.FitArmor(item, this.transform);
			this.FitArmor(item, this.ragdollPrefab.transform);
			this.FitMeat(item, this.ragdollPrefab.transform);
		}

		/// <summary>
		/// The renderer is found by the lowercased slot name under the target's first child, so
		/// Body becomes "body". Shared mesh and material are assigned, and a null mesh is logged
		/// and still assigned.
		/// </summary>
		private void FitArmor(ArmorItem item, Transform target) {
			string slotName = item.StuffArmor.Slot.ToString().ToLower();
			SkinnedMeshRenderer smr = target.transform.GetChild(0).FindChild(slotName).GetComponent<SkinnedMeshRenderer>();
			SkinnedMeshRenderer armorPrefabSMR = item.Prefab.transform.FindChild(slotName).GetComponent<SkinnedMeshRenderer>();
			if (armorPrefabSMR.sharedMesh == null) {
				DalriVex.Center.SGAnalytics.LogError("[Customizator.FitArmor] model_mesh.sharedMesh is null", false);
			}
			smr.sharedMesh = armorPrefabSMR.sharedMesh;
			smr.sharedMaterial = armorPrefabSMR.sharedMaterial;
		}
		
		/// <summary>
		/// Only the Body and Legs slots swap meat meshes. Any other slot leaves the list empty, and
		/// nothing changes. The target path gets the radical_model prefix, while the prefab path is
		/// used as is.
		/// </summary>
		private void FitMeat(ArmorItem item, Transform target) {
			var bloodParts = new List<string>();
			if (item.StuffArmor.Slot == ArmorSlotEnum.Body) {
				bloodParts = this.armorMeat;
			}
			else if (item.StuffArmor.Slot == ArmorSlotEnum.Legs) {
				bloodParts = this.legsMeat;
			}

			foreach (var path in bloodParts) {
				// radical_model/zero/bedro/R_foot_1/r_foot_break/r_cut_meat_d
				MeshFilter rbMeatMf = target.Find("radical_model/" + path).GetComponent<MeshFilter>();
				MeshFilter itemMeatMf = item.Prefab.transform.Find(path).GetComponent<MeshFilter>();
				rbMeatMf.sharedMesh = itemMeatMf.sharedMesh;
			}
		}

		/// <summary>
		/// Old instances of the slot are destroyed at once and the container is reused. The weapon
		/// is recorded even when its prefab is missing, and then null is returned. Of the two
		/// fitted copies, only the skeleton's WeaponPrefabInfo is returned.
		/// </summary>
		public WeaponPrefabInfo EquipGun(WeaponItem weapon) {
			if (this.weapons[weapon.StuffWeapon.Slot] != null) {
				this.weapons[weapon.StuffWeapon.Slot].Instances.ForEach(o => {
					DestroyImmediate(o);
				});
				this.weapons[weapon.StuffWeapon.Slot].Instances.Clear();
			} else {
				this.weapons[weapon.StuffWeapon.Slot] = new GunContainer();
			}

			this.weapons[weapon.StuffWeapon.Slot].Weapon = weapon;
			if (weapon.Prefab == null) {
				Debug.Log("Can't load prefab for " + weapon.StuffWeapon.Key);
				return null;
			}
			
			this.FitWeapon(weapon, this.ragdollPrefab);
			
			return this.FitWeapon(weapon, this.skeletInstance);
		}
		
		/// <summary>
		/// The gun is parented to the holder with zeroed local position and rotation and an x-scale
		/// of 1.001f. It is named after its slot, such as gun_Melee, and added to the slot's
		/// container.
		/// </summary>
		private WeaponPrefabInfo FitWeapon(WeaponItem weapon, RagdollPrefabInfo prefabInfo) {
			GameObject gameObjectGun = Instantiate(weapon.Prefab, prefabInfo.GunHolder);
			gameObjectGun.transform.localPosition = Vector3.zero;
			gameObjectGun.transform.localRotation = Quaternion.identity;
			gameObjectGun.transform.localScale = new Vector3(1.001f, 1.0f, 1.0f);
			gameObjectGun.name = "gun_" + weapon.StuffWeapon.Slot;
			prefabInfo.UpdateGuns(gameObjectGun.transform);

			var wpi = gameObjectGun.GetComponent<WeaponPrefabInfo>();
			
			this.weapons[weapon.StuffWeapon.Slot].Instances.Add(gameObjectGun);
			return wpi;
		}
		
		/// <summary>
		/// Only instances of the chosen slot are shown. Grenade instances stay hidden even when
		/// Grenade is chosen, and null containers are skipped.
		/// </summary>
		public void SwapGun(WeaponSlotEnum slot) {
			this.currentWeaponSlot = slot;
			foreach(var item in this.weapons) {
				if (item.Value == null) {
					continue;
				}
				item.Value.Instances.ForEach(delegate(GameObject o) {
					o.SetActive(item.Key == slot && item.Key != WeaponSlotEnum.Grenade);
				});
			}
		}

		/// <summary>
		/// A previous ragdoll is destroyed after a 3-second delay, so it stays in the scene
		/// briefly. For each skeleton bone, the first ragdoll bone with an equal name becomes its
		/// pair. Bones with no match get no Bone entry.
		/// </summary>
		protected void LoadBones() {
			if (this.ragdollInstance != null) {
				Destroy(this.ragdollInstance.gameObject, 3.0f);
				this.ragdollInstance = null;
			}

			this.ragdollInstance = this.ragdollPrefab.CloneChild(this.transform, false);
			this.ragdollInstance.name = "ragdoll";
			
			this.bones = new List<Bone>();
			var ragdollBones = this.ragdollInstance.GetAllBones();
			var originBones = this.skeletInstance.GetAllBones();
			
			foreach(var item in originBones) {
				BoneInfo found = ragdollBones.FirstOrDefault(o => o.Name == item.Name);
				if (found != null) {
					var newBone = new Bone(item, found);
					this.bones.Add(newBone);
				}
			}
			
		}
		
		public void RagdollSwap(bool state, RagdollTypeEnum type) {
			if (!state) {
				this.LoadBones();
			} else {
				// Each bone's pose is copied before StartRagdoll, because the joint anchor is
				// computed from the bone's current position.
				this.ragdollInstance.RootBone.localScale = skeletInstance.RootBone.localScale;

				foreach (var bone in this.bones) {
					bone.Ragdoll.Transform.position = bone.Origin.Transform.position;
					bone.Ragdoll.Transform.rotation = bone.Origin.Transform.rotation;
					bone.Ragdoll.StartRagdoll(type == RagdollTypeEnum.WeakBones);
				}
				
				// The gun holder moves under the ragdoll root, so guns follow the falling body.
				this.ragdollInstance.GunHolder.parent = this.ragdollInstance.RootBone;

				if (type != RagdollTypeEnum.WeakBones) {
					EffectPool.Instance.SpawnBloodOnWall(this.ragdollInstance.RootBone.position);
				}

				// Bones whose skeleton counterpart is inactive are hidden on the ragdoll too.
				foreach (var bone in this.bones) {
					if (!bone.Origin.Transform.gameObject.activeSelf) {
						bone.Ragdoll.Transform.gameObject.SetActive(false);
					}
				}

				if (type == RagdollTypeEnum.Decapitation) {
					this.ragdollInstance.BlowHead();
				}

				// For Beef, the cut pieces under BeefParent replace the whole-body root. The
				// ragdoll is then detached to the scene root, so it no longer follows this object.
				var isCut = type == RagdollTypeEnum.Beef;
				this.ragdollInstance.RootBone.gameObject.SetActive(!isCut);
				this.ragdollInstance.BeefParent.gameObject.SetActive(isCut);
				this.ragdollInstance.SetActive(true);
				this.ragdollInstance.transform.parent = null;
			}
			
			this.skeletInstance.gameObject.SetActive(!state);
		}

		/// <summary>
		/// Fields are assigned after AddComponent, so Awake has already built the slot dictionaries
		/// by the time the caller equips items.
		/// </summary>
		public static Customizator CreateSkin() {
			var skeletInstance = ResourceHolder.Instance.SkeletPrefab.Clone(true);
			skeletInstance.name = "skelet";
			var customizator = skeletInstance.gameObject.AddComponent<Customizator>();
			var prefabInfo = skeletInstance.gameObject.GetComponent<PrefabInfo>();
			customizator.Animator = prefabInfo.Animator;
			customizator.ragdollPrefab = ResourceHolder.Instance.RagdollPrefab.CloneChild(skeletInstance.transform, false);
			customizator.ragdollPrefab.name = "ragdoll_local_prefab";
			customizator.skeletInstance = skeletInstance;
			return customizator;
		}
	}
}
