/*
 * Shows a shop preview of the player's character on a pedestal. Awake finds the pedestal and hides
 * it. Start binds model events, builds a skin with Customizator.CreateSkin and parents it under
 * the pedestal base. Whenever equipment or preview items change, UpdateSkinItems rebuilds a target
 * EquipmentInfo from the armory, lays preview items over it and applies the differences to the
 * skin. It then writes is_weapon_and_armor_loaded, which ChangeActive reads to show or hide the
 * pedestal.
 */
using DalriVex.FSM;
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	internal class CharacterModelController : BaseBindableBehaviour
	{
		public static Transform pedestal;
		public static Transform pedestalBase;

		private Customizator selectedSkin;
		private WeaponSlotEnum weaponSlot;
		private EquipmentInfo equip = new EquipmentInfo();
		
		/// <summary>
		/// Both statics are shared by every instance, so the last Awake to run sets them.
		/// BuildCharacter needs pedestalBase, so Awake must run first.
		/// </summary>
		private void Awake()
		{
			pedestal = transform.GetChild(0);
			pedestalBase = pedestal.transform.FindChild("base");

			pedestal.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Bindings are made before BuildCharacter. ChangeActive runs after it, so the pedestal
		/// shows the flag that BuildCharacter's UpdateSkinItems has just written.
		/// </summary>
		private void Start()
		{
			BindEvent("update_character_model", UpdateSkinItems);
			BindChangeField("current_selected_item", OnNewItemEquip);
			BindChangeField("is_weapon_and_armor_loaded", ChangeActive);
			BindChangeField("preview_items_list", UpdateSkinItems);

			BuildCharacter();
			ChangeActive();
		}
		
		private void ChangeActive()
		{
			pedestal.gameObject.SetActive(Main.Instance.Data.GetBool("is_weapon_and_armor_loaded"));
		}

		/// <summary>
		/// Only a WeaponItem changes weaponSlot and the shop pose: Melee gets the melee pose, any
		/// other slot the idle pose. For any other item the previous slot is kept, and SwapGun
		/// still runs with it.
		/// </summary>
		private void OnNewItemEquip(ZEventArgs args)
		{
			var obj = Main.Instance.Data.Get("current_selected_item");
			if (obj is WeaponItem) {
				this.weaponSlot = (obj as WeaponItem).StuffWeapon.Slot;
				if (this.weaponSlot == WeaponSlotEnum.Melee) {
					selectedSkin.Animator.CrossFade("melee_on_shop", 0.3f);
				} else {
					selectedSkin.Animator.CrossFade("idle_on_shop", 0.3f, PlayMode.StopSameLayer);
				}
			}

			selectedSkin.SwapGun(this.weaponSlot);
		}
		
		private void BuildCharacter()
		{
			selectedSkin = Customizator.CreateSkin();
			Destroy(selectedSkin.GetComponent<Collider>());
			selectedSkin.transform.SetParentClear(pedestalBase);

			selectedSkin.transform.localPosition = Vector3.zero;
			selectedSkin.transform.localRotation = Quaternion.identity;

			// Both shop poses use layer 1 with Blend mode. The idle CrossFade uses StopSameLayer,
			// so switching to idle stops the melee clip on that layer.
			selectedSkin.Animator["idle_on_shop"].blendMode = AnimationBlendMode.Blend;
			selectedSkin.Animator["idle_on_shop"].layer = 1;
			selectedSkin.Animator["melee_on_shop"].blendMode = AnimationBlendMode.Blend;
			selectedSkin.Animator["melee_on_shop"].layer = 1;

			selectedSkin.Animator.Play("idle_on_shop");
			
			Destroy(selectedSkin.GetComponent<Rigidbody>());

			UpdateSkinItems();
		}

		/// <summary>
		/// Equipped items fill every slot first. Each preview item then overwrites its own slot, so
		/// a later preview beats an earlier one and the last preview weapon sets weaponSlot. Any
		/// exception is logged and sets the loaded flag false.
		/// </summary>
		private void UpdateSkinItems()
		{
			try {
				foreach(WeaponSlotEnum wSlot in Helper.GetActualWeaponSlots()) {
					equip.Weapons[wSlot] = CharacterData.Instance.ArmoryInfo.GetEquippedWeapon(wSlot);
				}
				
				foreach(ArmorSlotEnum aSlot in Helper.GetEnumValues<ArmorSlotEnum>()) {
					equip.Armor[aSlot] = CharacterData.Instance.ArmoryInfo.GetEquippedArmor(aSlot);
				}

				var previewItems = this.Model.Get("preview_items_list") as List<IArmoryItem>;
				if (previewItems != null) {
					foreach (var item in previewItems) {
						if (item is WeaponItem) {
							WeaponItem weapon = item as WeaponItem;
							equip.Weapons[weapon.StuffWeapon.Slot] = weapon;
							this.weaponSlot = weapon.StuffWeapon.Slot;
						} else if (item is ArmorItem) {
							ArmorItem armor = item as ArmorItem;
							equip.Armor[armor.StuffArmor.Slot] = armor;
						}
					}
				}

				UpdateEquip();
				selectedSkin.SwapGun(weaponSlot);
				Main.Instance.Data.Set("is_weapon_and_armor_loaded", true);
				
			} catch (System.Exception e) {
				Debug.LogException(e);
				Main.Instance.Data.Set("is_weapon_and_armor_loaded", false);
			}
		}

		/// <summary>
		/// Items are compared by reference, and only slots whose item differs from the skin's
		/// current item are re-equipped.
		/// </summary>
		private void UpdateEquip()
		{
			foreach(ArmorSlotEnum aSlot in Helper.GetEnumValues<ArmorSlotEnum>()) {
				if (selectedSkin.GetEquippedArmor(aSlot) != equip.Armor[aSlot]) {
					selectedSkin.EquipNewArmor(equip.Armor[aSlot]);
				}
			}

			foreach(WeaponSlotEnum wSlot in Helper.GetActualWeaponSlots()) {
				if (selectedSkin.GetEquippedWeapon(wSlot) != equip.Weapons[wSlot]) {
					selectedSkin.EquipGun(equip.Weapons[wSlot]);
				}
			}
		}
	}
}
