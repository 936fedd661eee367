/*
 * Drives the local player's character each frame: it reads stick input from the shared input
 * control, moves a CharacterController with its own gravity and jump model, aims, and turns
 * primary, melee and grenade attacks into ShootInfo records sent through the Photon client. Update
 * services the TimersManager first; SendMove carries that manager's timer attribute and sends the
 * position packet. Rifle shots are not sent on their own. They wait in shootToSend and travel with
 * the next position packet, which then clears them. The shared timeToShot cooldown gates both
 * primary and melee attacks, and recoilProgress builds up with rifle fire and decays while the
 * weapon is ready. The input subscription made in Awake is removed in OnDestroy.
 */
using System;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DalriVex.FlatArmy
{
	public class Soul : MonoBehaviour
	{
		/// <summary>
		/// Seconds until the next primary or melee attack is allowed. It is set from
		/// GetActualCooldown and counted down in Update, clamped to 0..100. The laser sight shows
		/// only when it is exactly 0.
		/// </summary>
		public float timeToShot;
		/// <summary>
		/// True while the grenade stick is held, so the pin sound plays once per hold rather than
		/// every frame.
		/// </summary>
		private bool alreadyPulledRing;
		/// <summary>
		/// Last fired direction after recoil rotation. It starts pointing right.
		/// </summary>
		private Vector2 recoilVector = Vector2.right;
		/// <summary>
		/// Set to 0.5 after a throw and counted down to 0. GrenadeThrow requires it to be exactly
		/// 0.
		/// </summary>
		private float throwCooldown;
		/// <summary>
		/// Runs from 0 to 1 and feeds only the rifle branch of GetRecoilAngle. Each rifle shot
		/// raises it, and it decays at 0.5 per second while timeToShot is 0.
		/// </summary>
		private float recoilProgress;
		/// <summary>
		/// Downward speed. While airborne it grows by 12 per second up to 15, so it caps after 1.25
		/// s; it resets to 0 on the ground.
		/// </summary>
		private float gravity;
		private float elapsedTime;
		/// <summary>
		/// Upward speed of a jump. It is set to 10 (more with the Wild perk) and decays toward 0 by
		/// Lerp each frame.
		/// </summary>
		private float jumpStr;
		/// <summary>
		/// Extra lift equal to gravity / 2.5, applied while the stick stays above 0.5 during a
		/// jump.
		/// </summary>
		private float jumpSupport;
		private CharacterController controller;
		/// <summary>
		/// Set when a jump starts; landing with it set counts one step of the jump achievement.
		/// </summary>
		private bool isTopJump;
		private InGameInputControl inputControl;
		private TimersManager timerManager;
		/// <summary>
		/// Pending rifle shot for the next SendMove. A newer rifle shot fired before that send
		/// replaces it, so at most one goes per packet.
		/// </summary>
		private ShootInfo shootToSend;
		private ScatterAngleControl scatterControl;
		/// <summary>
		/// Points at the most recently awakened Soul.
		/// </summary>
		public static Soul Instance { get; private set; }

		public Vector2 ShootingVector { get; private set; }

		public LocalPlayer Player { get; set; }

		public Vector2 InputMovingVector
		{
			get
			{
				// Reports no movement whenever the moving stick is not active, even if its vector
				// is non-zero.
				return InputMovingState ? inputControl.Vectors[StickerType.Moving] : Vector2.zero;
			}
		}

		public Vector2 InputShootingVector
		{
			get
			{
				return inputControl.Vectors[StickerType.Shooting];
			}
		}

		public Vector2 InputGrenadeVector
		{
			get
			{
				return inputControl.Vectors[StickerType.Grenade];
			}
		}

		public bool InputMovingState
		{
			get
			{
				return inputControl.States[StickerType.Moving];
			}
		}

		public bool InputMeleeState
		{
			get
			{
				return inputControl.States[StickerType.Melee];
			}
		}

		public bool InputShootingState
		{
			get
			{
				return inputControl.States[StickerType.Shooting];
			}
		}

		public bool InputGrenadeState
		{
			get
			{
				return inputControl.States[StickerType.Grenade];
			}
		}

		public bool IsSniping { get; private set; }

		public bool CanMove { get; set; }

		private Client Client
		{
			get
			{
				return Main.Instance.PhotonClient;
			}
		}

		protected void Awake()
		{
			this.scatterControl = this.GetComponentInChildren<ScatterAngleControl>();
			// The scatter indicator starts with no spread until Update computes a recoil angle.
			this.scatterControl.Angle = 0f;
			this.timerManager = new TimersManager(this);
			Soul.Instance = this;
			this.CanMove = true;
			this.controller = this.GetComponent<CharacterController>();
			this.inputControl = InGameInputControl.Instance;
			// Subscribes to stick releases. OnDestroy removes this handler again.
			this.inputControl.OnEndAction += this.OnInputAction;
		}

		private void OnDestroy()
		{
			this.inputControl.OnEndAction -= this.OnInputAction;
		}

		[TimersManager.Timer(0.05f, false)]
		private void SendMove()
		{
			// Sends only while the avatar is alive and not a ragdoll. If these checks fail, a
			// pending rifle shot stays in shootToSend until a later send succeeds or a newer shot
			// replaces it.
			if (this.Client != null && this.transform != null && this.Player != null && this.Player.Alive && this.Player.AttachedAvatar != null && !this.Player.AttachedAvatar.IsRagdoll)
			{
				this.Client.SendPosition(this.transform.localPosition, this.InputMovingVector, this.ShootingVector, this.InputGrenadeState, this.shootToSend, null);
				this.shootToSend = null;
			}
		}

		/// <summary>
		/// Handles a stick's end action with its final direction. For sniper and launcher this is
		/// the only path that fires, because ShootingUpdate skips them.
		/// </summary>
		private void OnInputAction(StickerType t, Vector2 dir)
		{
			if (t == StickerType.Shooting)
			{
				this.ShootAction(dir);
			}

			if (t == StickerType.Grenade)
			{
				this.GrenadeThrow(dir);
			}
		}

		/// <summary>
		/// Adds the Power1 of the one perk matching the weapon's damage type to the weapon's total
		/// accuracy modifier, then clamps to 0..1. For example, 0.8 plus a 0.3 perk gives 1.
		/// </summary>
		private float GetActualAccuracy()
		{
			var weapon = this.Player.Weapons[WeaponSlotEnum.Primary];
			float accuracy = weapon.Item.AccuracyModifierTotal;
			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.LowRecoil) && weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Shotgun)
			{
				accuracy += this.Player.Perks[PerkTypeEnum.LowRecoil].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.CollimatorSight) && weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Rifle)
			{
				accuracy += this.Player.Perks[PerkTypeEnum.CollimatorSight].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.EagleEye) && weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Sniper)
			{
				accuracy += this.Player.Perks[PerkTypeEnum.EagleEye].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.Engineer) && weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Launcher)
			{
				accuracy += this.Player.Perks[PerkTypeEnum.Engineer].Power1;
			}

			return Mathf.Clamp01(accuracy);
		}

		/// <summary>
		/// Returns a spread angle in degrees. Rifle: Lerp(20, 5, accuracy) × recoilProgress × coef;
		/// accuracy 0.5 and progress 0.4 give 12.5 × 0.4 = 5, or 1.65 when sitting. Shotgun ignores
		/// sitting and progress; accuracy 0.5 gives (0.1 + 0.25) × 40 = 14. Sniper and launcher:
		/// Lerp(6, 2, accuracy) × coef, so accuracy 0.5 gives 4.
		/// </summary>
		private float GetRecoilAngle()
		{
			var weapon = this.Player.Weapons[WeaponSlotEnum.Primary];
			float accuracy = this.GetActualAccuracy();
			float coef = 1f;
			if (this.Player.AttachedAvatar.IsSitting)
			{
				coef = 0.33f;
			}

			switch (weapon.Item.StuffWeapon.DamageType)
			{
				case DamageTypeEnum.Rifle:
					{
						float maxRecoil = Mathf.Lerp(20f, 5f, accuracy);
						return this.recoilProgress * maxRecoil * coef;
					}

				case DamageTypeEnum.Shotgun:
					{
						accuracy = 0.1f + Mathf.Clamp01(1f - accuracy) * 0.5f;
						return accuracy * 40f;
					}

				case DamageTypeEnum.Sniper:
				case DamageTypeEnum.Launcher:
					{
						float maxRecoil = Mathf.Lerp(6f, 2f, accuracy);
						return maxRecoil * coef;
					}

				default:
					{
						return 0f;
					}
			}
		}

		private void ShootAction(Vector2 shootVector)
		{
			Client client = Main.Instance.PhotonClient;
			if (client == null || client.State == ClientState.Disconnected || client.CurrentRoom == null || client.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
			{
				return;
			}

			var weapon = this.Player.Weapons[WeaponSlotEnum.Primary];
			// The primary weapon is blocked while cooling down or at full heat.
			if (!this.Player.Alive || this.timeToShot > 0 || this.Player.HeatProgress >= 1f || weapon == null)
			{
				return;
			}

			this.timeToShot = this.Player.GetActualCooldown(WeaponSlotEnum.Primary);
			this.Player.AddHeat(weapon.Item.StuffWeapon.HeatPerShot);
			Vector3 barrelPos = this.Player.AttachedAvatar.transform.TransformPoint(Vector3.up);
			var gunPrefab = weapon.Info as GunPrefabInfo;
			if (gunPrefab == null)
			{
				return;
			}

			barrelPos = weapon.Info.transform.TransformPoint(new Vector3(gunPrefab.barrel.x, gunPrefab.barrel.y, 0f));
			// Offset from the avatar origin to the muzzle. It is later added to this object's
			// position so the shot starts at the barrel.
			Vector3 offset = barrelPos - this.Player.AttachedAvatar.transform.position;
			float accuracy = this.GetActualAccuracy();
			// The sign is random, since Mathf.Sign(0) gives 1. The size is 1 − v² with v uniform
			// in 0..1, which skews toward the full angle: v = 0.5 gives 0.75 of GetRecoilAngle.
			float randomRecoil = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)) * (1f - Mathf.Pow(UnityEngine.Random.value, 2f)) * this.GetRecoilAngle();
			if (weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Rifle)
			{
				// Recoil buildup per shot scales with the weapon cooldown. For example, accuracy
				// 0.5 gives Lerp 0.06; with cooldown 0.1 that is 0.06 × 0.1 × 10 = 0.06 per shot.
				float progressStep = Mathf.Lerp(0.1f, 0.02f, accuracy) * weapon.Item.Cooldown * 10f;
				this.recoilProgress = Mathf.Clamp(this.recoilProgress + progressStep, 0f, 1f);
				this.recoilVector = Quaternion.Euler(0f, 0f, randomRecoil) * shootVector;

				CombatCamera.Instance.Shake(-this.recoilVector.normalized, weapon.Item.Cooldown * 0.2f);
			}
			else if (weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Sniper || weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Launcher)
			{
				this.recoilVector = Quaternion.Euler(0f, 0f, randomRecoil) * shootVector;

				CombatCamera.Instance.Shake(ShakeTypes.SniperRecoil, 0, -this.recoilVector.normalized);
			}
			else
			{
				// Shotgun shots go exactly along the stick; their spread appears only in the
				// scatter indicator angle.
				this.recoilVector = shootVector;
			}

			// Any attack ends invulnerability.
			if (this.Player.Invulnerable == true)
			{
				this.Player.Invulnerable = false;
			}

			var newShoot = new ShootInfo
			{
				Position = this.transform.position + offset,
				Direction = this.recoilVector.normalized,
				WeaponSlot = WeaponSlotEnum.Primary,
				DamageType = weapon.Item.StuffWeapon.DamageType,
				DamageMod = this.GetPrimaryDamageMod(weapon.Item.StuffWeapon.DamageType),
			};
			// Rifle shots ride with the next SendMove packet; every other type is sent at once.
			if (newShoot.DamageType == DamageTypeEnum.Rifle)
			{
				this.shootToSend = newShoot;
				return;
			}

			Main.Instance.PhotonClient.SendShoot(newShoot);
		}

		/// <summary>
		/// Adds the Power1 of the perk matching the damage type to the global modifier.
		/// KungFuMaster subtracts its Power2 for every primary type. For example, 1.0 + SpecOps 0.2
		/// − KungFu 0.1 gives 1.1 for a rifle.
		/// </summary>
		private float GetPrimaryDamageMod(DamageTypeEnum weaponDamageType)
		{
			float mod = this.Player.GlobalDamageMod;
			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.SpecOps) && weaponDamageType == DamageTypeEnum.Rifle)
			{
				mod += this.Player.Perks[PerkTypeEnum.SpecOps].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.Soldier) && weaponDamageType == DamageTypeEnum.Shotgun)
			{
				mod += this.Player.Perks[PerkTypeEnum.Soldier].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.Demolisher) && weaponDamageType == DamageTypeEnum.Launcher)
			{
				mod += this.Player.Perks[PerkTypeEnum.Demolisher].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.Sniper) && weaponDamageType == DamageTypeEnum.Sniper)
			{
				mod += this.Player.Perks[PerkTypeEnum.Sniper].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.KungFuMaster))
			{
				mod -= this.Player.Perks[PerkTypeEnum.KungFuMaster].Power2;
			}

			return mod;
		}

		/// <summary>
		/// Melee adds Butcher's Power1 and, unlike primary fire, KungFuMaster's Power1.
		/// </summary>
		private float GetMeleeDamageMod()
		{
			float mod = this.Player.GlobalDamageMod;
			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.Butcher))
			{
				mod += this.Player.Perks[PerkTypeEnum.Butcher].Power1;
			}

			if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.KungFuMaster))
			{
				mod += this.Player.Perks[PerkTypeEnum.KungFuMaster].Power1;
			}

			return mod;
		}

		/// <summary>
		/// Melee shares timeToShot and the heat limit with primary fire but adds no heat. It aims
		/// along ShootingVector as computed in Update.
		/// </summary>
		public void MeleeAttack()
		{
			var weapon = this.Player.Weapons[WeaponSlotEnum.Melee];
			if (!this.Player.Alive || this.timeToShot > 0 || this.Player.HeatProgress >= 1f || weapon == null)
			{
				return;
			}

			this.timeToShot = this.Player.GetActualCooldown(WeaponSlotEnum.Melee);

			if (this.Player.Invulnerable == true)
			{
				this.Player.Invulnerable = false;
			}

			var newShoot = new ShootInfo
			{
				Position = this.transform.position,
				Direction = this.ShootingVector,
				DamageType = weapon.Item.StuffWeapon.DamageType,
				WeaponSlot = WeaponSlotEnum.Melee,
				DamageMod = this.GetMeleeDamageMod(),
			};
			Main.Instance.PhotonClient.SendShoot(newShoot);
		}

		public void ShootingUpdate()
		{
			// Sniper and launcher never fire while the stick is held. They fire once, through
			// OnInputAction, when the stick is released. With no primary weapon nothing fires.
			if (this.Player.Weapons[WeaponSlotEnum.Primary] != null
				&& this.Player.Weapons[WeaponSlotEnum.Primary].Item.StuffWeapon.DamageType != DamageTypeEnum.Launcher
				&& this.Player.Weapons[WeaponSlotEnum.Primary].Item.StuffWeapon.DamageType != DamageTypeEnum.Sniper)
			{
				this.ShootAction(this.ShootingVector);
			}
		}

		public void GrenadeThrow(Vector2 direction)
		{
			// Grenades ignore timeToShot and heat; only the count and their own 0.5 s cooldown
			// gate them.
			if (!this.Player.Alive || this.Player.Grenades <= 0 || this.throwCooldown != 0f)
			{
				return;
			}

			if (this.Player.Invulnerable == true)
			{
				this.Player.Invulnerable = false;
			}

			this.Player.Grenades--;
			if (this.Player.Grenades <= 0)
			{
				// Once the last grenade is thrown, the grenade button's enabled flag is cleared in
				// the shared data store.
				Main.Instance.Data.Set(StickerButtonControl.GetEnabledDataname(StickerType.Grenade), false);
			}

			var weapon = this.Player.Weapons[WeaponSlotEnum.Grenade];
			Vector3 barrelPos = this.Player.AttachedAvatar.transform.TransformPoint(Vector3.up);
			var gunPrefab = weapon.Info as GunPrefabInfo;
			barrelPos = weapon.Info.transform.TransformPoint(new Vector3(gunPrefab.barrel.x, gunPrefab.barrel.y, 0f));
			Vector3 offset = barrelPos - this.Player.AttachedAvatar.transform.position;
			var newShoot = new ShootInfo
			{
				Position = this.transform.position + offset,
				Direction = direction,
				DamageType = weapon.Item.StuffWeapon.DamageType,
				WeaponSlot = WeaponSlotEnum.Grenade,
				DamageMod = this.Player.GlobalDamageMod,
			};
			Main.Instance.PhotonClient.SendShoot(newShoot);
			this.throwCooldown = 0.5f;
		}

		protected void Update()
		{
			// Timers run before every early return, so SendMove keeps firing even when the avatar
			// is missing or movement is disabled.
			this.timerManager.Service();

			if (this.Player.AttachedAvatar == null)
			{
				return;
			}

			if (!this.CanMove)
			{
				return;
			}

			var moveDirection = this.InputMovingVector;
			// Downward stick input is dropped for aiming, so moving down never aims the weapon
			// down.
			moveDirection = new Vector2(moveDirection.x, Mathf.Clamp01(this.InputMovingVector.y));

			// Aim priority: grenade stick (not normalized), then shooting stick, then movement.
			// With no input, the previous ShootingVector is kept.
			if (this.InputGrenadeState)
			{
				this.ShootingVector = this.InputGrenadeVector;
			}
			else if (this.InputShootingState)
			{
				this.ShootingVector = this.InputShootingVector.normalized;
			}
			else if (!moveDirection.IsZero())
			{
				this.ShootingVector = moveDirection.normalized;
			}

			this.scatterControl.Distance = 0;

			this.IsSniping = false;
			if (this.Player.Alive && this.Player.Weapons[WeaponSlotEnum.Primary] != null && this.Player.Weapons[WeaponSlotEnum.Primary].Item != null)
			{
				var weapon = this.Player.Weapons[WeaponSlotEnum.Primary];
				// Pushing the shooting stick past 0.7 marks sniping for sniper weapons and swaps
				// the avatar to the primary gun.
				if (this.InputShootingState && this.InputShootingVector.magnitude > 0.7f)
				{
					if (weapon.Item.StuffWeapon.DamageType == DamageTypeEnum.Sniper)
					{
						this.IsSniping = true;
					}

					if (this.Player.AttachedAvatar.CurrentWeaponSlot != WeaponSlotEnum.Primary)
					{
						this.Player.AttachedAvatar.SwapGun(WeaponSlotEnum.Primary);
					}
				}
			}

			if (this.Player.AttachedAvatar.CurrentWeaponSlot == WeaponSlotEnum.Primary && this.Player.Weapons[WeaponSlotEnum.Primary] != null && this.Player.Weapons[WeaponSlotEnum.Primary].Item != null)
			{
				var weapon = this.Player.Weapons[WeaponSlotEnum.Primary];
				var gunInfo = weapon.Info as GunPrefabInfo;
				if (this.Player.Alive)
				{
					this.scatterControl.Direction = this.ShootingVector;
					// The indicator is drawn from the muzzle with the current recoil angle. Only
					// rifles get a visible length of 1.5.
					this.scatterControl.Angle = this.GetRecoilAngle();
					Vector3 handPivotPos = weapon.Info.transform.TransformPoint(new Vector3(gunInfo.barrel.x, gunInfo.barrel.y, 0f));
					this.scatterControl.transform.position = handPivotPos;
					switch (weapon.Item.StuffWeapon.DamageType)
					{
						case DamageTypeEnum.Rifle:
							{
								this.scatterControl.Distance = 1.5f;
								break;
							}

						default:
							{
								this.scatterControl.Distance = 0;
								break;
							}
					}
				}
			}

			if (this.Player.AttachedAvatar.LaserRay != null)
			{
				// The laser shows only while the player is aiming, alive and ready to fire.
				this.Player.AttachedAvatar.LaserRay.GetChild(0).GetComponent<Renderer>().enabled = this.InputShootingState && this.Player.Alive && this.timeToShot == 0;
			}

			// The upper bound is the current value, so this only ever counts down to 0.
			this.throwCooldown = Mathf.Clamp(this.throwCooldown - Time.deltaTime, 0f, this.throwCooldown);
			this.timeToShot = Mathf.Clamp(this.timeToShot - Time.deltaTime, 0f, 100f);
			Client client = Main.Instance.PhotonClient;
			if (client == null || client.State == ClientState.Disconnected || client.CurrentRoom == null || client.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
			{
				return;
			}

			if (this.InputGrenadeState)
			{
				if (!this.alreadyPulledRing)
				{
					// Plays once on the first frame of a grenade hold.
					EffectManager.PlayWorldSoundByName(this.gameObject, "pin_pull", 1f);
				}

				this.alreadyPulledRing = true;
			}
			else
			{
				this.alreadyPulledRing = false;
			}
			if (client.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started || !this.Player.Alive)
			{
				return;
			}

			// The same 0.7 threshold as for aiming. Holding past it fires each frame that the
			// cooldown allows.
			if (this.InputShootingState && this.InputShootingVector.magnitude > 0.7f)
			{
				this.ShootingUpdate();
			}

			if (this.InputMeleeState)
			{
				this.MeleeAttack();
			}

			if (this.timeToShot == 0)
			{
				// Recoil decays only while the weapon is ready, so a full recoil of 1 clears in 2
				// seconds of not firing.
				this.recoilProgress = Mathf.Clamp(this.recoilProgress - Time.deltaTime * 0.5f, 0f, 1f);
			}

			// Only horizontal input moves the player, with a dead zone below 30% of max speed. For
			// example, max 5 and stick x 0.25 gives 1.25 < 1.5, so the player does not move.
			var moveSpeed = this.InputMovingVector * this.Player.AttachedAvatar.MaxPlayerSpeed;
			moveSpeed.y = 0;
			if (moveSpeed.magnitude < this.Player.AttachedAvatar.MaxPlayerSpeed * 0.3f)
			{
				moveSpeed = Vector2.zero;
			}

			// Pulling the stick down past 0.8 halts horizontal movement.
			if (this.InputMovingVector.y < -0.8f)
			{
				moveSpeed.x = 0;
			}

			if (this.controller.isGrounded)
			{
				if (this.isTopJump)
				{
					DalriVex.Center.SGStoreGameServices.IncrementAchievementProgress("ACHIEVEMENT_FUN_JUMP_ID", 1, 1000);
				}

				this.isTopJump = false;
				this.gravity = 0f;
				this.jumpStr = 0f;
			}
			else
			{
				this.gravity = Mathf.Clamp(this.gravity + Time.deltaTime * 12f, 0f, 15f);
			}

			if (this.jumpStr < 0.001f)
			{
				// A jump starts only once the previous one has fully decayed and the stick is
				// pushed up past 0.7. Wild with Power1 0.2 gives 10 + 2 = 12.
				if (this.InputMovingVector.y > 0.7f)
				{
					this.jumpStr = 10;
					if (this.Player.ActivePerks.HasFlag(PerkTypeEnum.Wild))
					{
						this.jumpStr += this.jumpStr * this.Player.Perks[PerkTypeEnum.Wild].Power1;
					}

					this.isTopJump = true;
				}
			}

			if (this.jumpStr > 0.001f)
			{
				if (this.InputMovingVector.y > 0.5f)
				{
					this.jumpSupport = this.gravity / 2.5f;
				}
				else
				{
					this.jumpSupport = 0;
				}
			}
			else
			{
				this.jumpSupport = 0;
			}

			// Decays by a fraction of deltaTime per frame. At 60 fps that is about 1.7% each
			// frame.
			this.jumpStr = Mathf.Lerp(this.jumpStr, 0f, Time.deltaTime);

			moveSpeed.y += -this.gravity + this.jumpStr + this.jumpSupport;

			// Maps jump strength to jetpack visuals: jumpStr 10 gives 0.7, and anything below 3
			// gives 0.
			this.Player.AttachedAvatar.JetpackForce = Mathf.Clamp01((this.jumpStr / 10) - 0.3f);
			if (this.controller.isGrounded)
			{
				// On the ground, horizontal speed is divided by the vertical speed magnitude,
				// clamped to 1..10.
				moveSpeed.x = moveSpeed.x / Mathf.Clamp(Mathf.Abs(this.controller.velocity.y), 1, 10);
			}

			this.controller.Move(moveSpeed * Time.deltaTime);
			// Keeps the avatar at the controller's position after the move.
			this.Player.AttachedAvatar.SetLocalPosition(this.transform.localPosition, true);
		}

		public class PositionState
		{
			public Vector2 position;

			public Vector2 inputMove;

			public Vector2 inputShoot;

			public float time;
		}
	}
}
