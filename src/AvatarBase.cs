/*
 * Drives the visible side of one player avatar in a Unity scene: it eases the transform toward a
 * target position, picks locomotion and aim animations, shows and hides weapon models and flares,
 * layers effect materials on the body, and switches to a ragdoll on death. Create builds the skin
 * through Customizator and attaches this component. Awake caches the capsule collider, model scale
 * and PrefabInfo, and Start configures animation layers, so members that touch Animator or the
 * collider assume both have run. Each Update eases the transform, feeds the jetpacks, runs
 * CheckPositionAnimations and services timers unless IsRagdoll is set, while FixedUpdate reapplies
 * the primary aim blend. Player must be assigned before Update, UpdateEffects or Shoot run,
 * because they read it without a null check.
 */
namespace DalriVex.FlatArmy
{
    using System;
    using System.Collections.Generic;
    using UniLinq;
    using UnityEngine;

    public class AvatarBase : MonoBehaviour
    {
        // Fields
        private Vector2 currentVelocity;
        /// <summary>
        /// Velocity snapshot taken at the moment of landing; CheckPositionAnimations uses its y
        /// component to size the crouch window after a fall.
        /// </summary>
        private Vector2 groundVelocity;
        /// <summary>
        /// Time.time when the avatar last left the ground, stamped by the IsGrounded setter and
        /// read through JumpDuration.
        /// </summary>
        private float jumpTime;
        /// <summary>
        /// Time.time of the last landing, read through GroundDuration.
        /// </summary>
        private float groundTime;
        private bool isGroundedPrev;
        /// <summary>
        /// Raised by TakeDamage up to a cap of 0.25 and eased back toward zero in every non-ragdoll
        /// Update.
        /// </summary>
        private float damageStopDuration;
        private CapsuleCollider capsule;
        private Customizator customizator;
        /// <summary>
        /// Plane position (z zeroed) of the last sample that counted as movement; it changes only
        /// when a sample moved at least 0.05 units.
        /// </summary>
        private Vector3 lastPosition;
        /// <summary>
        /// Time.time of that last movement sample, so the velocity estimate divides by the time
        /// since the avatar last really moved.
        /// </summary>
        private float lastTimePositionChange;
        /// <summary>
        /// Original collider geometry captured in Awake, scaled down and restored by
        /// ResizeCollider.
        /// </summary>
        private Vector3 startColliderCenter;
        private float startColliderHeight;
        /// <summary>
        /// Latch so the pin-pull sound and weapon swap happen once per grenade hold rather than
        /// every frame.
        /// </summary>
        private bool alreadyPulledRing;
        /// <summary>
        /// Swipe effect instance built from the melee prefab, replaced on each melee equip and
        /// shown only while the melee slot is active.
        /// </summary>
        private GameObject meleeEffectInstance;
        /// <summary>
        /// Muzzle light created lazily once and then reparented to each newly equipped gun.
        /// </summary>
        private GameObject shootLightFlash;
        /// <summary>
        /// Renderers collected under the equipped gun's parent, rebuilt on every EquipGun and
        /// toggled by ChangeVisible.
        /// </summary>
        private List<Renderer> weaponRenderers = new List<Renderer>();
        private WeaponSlotEnum currentActiveSlot;
        private BodyEffectEnum currentEffects;
        private TimersManager timersManager;
        /// <summary>
        /// Clip name sets used by CheckTargeting to blend aim poses; filled in Start.
        /// </summary>
        private TargetingAnimations PrimaryAnimations;
        private TargetingAnimations GrenadeAnimations;

        // Properties
        public Action<Collider> OnTriggerEnterEvent { get; set; }

        public GamePlayer Player { get; set; }

        public bool IsRagdoll { get; set; }

        public Vector3 TopColliderPoint
        {
            get
            {
                // ClosestPointOnBounds clamps a point 3 units above the pivot onto the collider's
                // bounding box, so when the box ends below that height the result lies on its top
                // face.
                return this.capsule.ClosestPointOnBounds((base.transform.position + (Vector3.up * 3f)));
            }
        }

        public float HeadColliderRadius
        {
            get
            {
                return 0.3f;
            }
        }

        public bool IsSitting { get; protected set; }

        public float MaxPlayerSpeed
        {
            get
            {
                // Modifiers apply in order. With base 4, JustRecovered gives 6, Furios with Power1
                // 0.2 gives 7.2, and Tank with Power1 0.25 then gives 5.4, because the Tank cut
                // scales the already boosted value.
                float speed = 4f;
                if (this.Player.JustRecovered)
                {
                    speed *= 1.5f;
                }
                if ((this.Player.ActivePerks & PerkTypeEnum.Furios) == PerkTypeEnum.Furios)
                {
                    speed += speed * this.Player.Perks[PerkTypeEnum.Furios].Power1;
                }
                if ((this.Player.ActivePerks & PerkTypeEnum.Tank) == PerkTypeEnum.Tank)
                {
                    speed *= 1f - this.Player.Perks[PerkTypeEnum.Tank].Power1;
                }
                return speed;
            }
        }

        public Transform Body
        {
            get
            {
                return this.customizator.Body;
            }
        }

        public float JetpackForce { get; set; }

        public bool IsGrenadeInHand { get; set; }

        public Vector2 ShootingVector
        {
            get
            {
                return this.Player.ShootingVectorSmooth;
            }
        }

        public Vector2 MovingVector
        {
            get
            {
                return this.Player.MovingVector;
            }
        }

        public Transform LaserRay { get; set; }

        private Vector3 Position { get; set; }

        public BodyEffectEnum BodyEffects
        {
            get
            {
                return this.currentEffects;
            }
            // Materials are rebuilt only on a real change, while SetBodyEffect always rebuilds.
            set
            {
                if (value != this.currentEffects)
                {
                    this.currentEffects = value;
                    this.UpdateEffects();
                }
            }
        }

        private bool IsInActiveRoom
        {
            get
            {
                // True only when the Photon client and its room both exist and the game status is
                // Started. Aiming, shooting animation and the enemy marker depend on it.
                return ((Main.Instance.PhotonClient != null) && (Main.Instance.PhotonClient.CurrentRoom != null)) && (Main.Instance.PhotonClient.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started);
            }
        }

        public float JumpDuration
        {
            get
            {
                return (Time.time - this.jumpTime);
            }
        }

        public float GroundDuration
        {
            get
            {
                return (Time.time - this.groundTime);
            }
        }

        public bool IsGrounded
        {
            get
            {
                return this.isGroundedPrev;
            }
            // Records ground transitions. Leaving the ground stamps jumpTime. Landing stamps
            // groundTime and snapshots the current velocity. Assigning an unchanged value only
            // rewrites the flag.
            set
            {
                if (this.isGroundedPrev && !value)
                {
                    this.jumpTime = Time.time;
                }
                if (!this.isGroundedPrev && value)
                {
                    this.groundTime = Time.time;
                    this.groundVelocity = this.currentVelocity;
                }
                this.isGroundedPrev = value;
            }
        }

        private PrefabInfo PrefabInfo { get; set; }

        private Animation Animator
        {
            get
            {
                return this.PrefabInfo.Animator;
            }
        }

        /// <summary>
        /// Magnitude of the model child's x scale, reapplied with a sign by CheckTargeting to
        /// mirror the model.
        /// </summary>
        private float LocalScaleFactor { get; set; }

        public WeaponSlotEnum CurrentWeaponSlot
        {
            get
            {
                return this.currentActiveSlot;
            }
        }

        private Renderer TeamMarkerRenderer { get; set; }

        // Methods
        public static AvatarBase Create()
        {
            // AddComponent runs Awake on an active object before customizator is assigned, and
            // Awake does not use customizator.
            Customizator skin = Customizator.CreateSkin();
            AvatarBase avatar = skin.gameObject.AddComponent<AvatarBase>();
            avatar.customizator = skin;
            // The new avatar starts 1000 units along the forward axis until a caller positions it.
            skin.transform.position = Vector3.forward * 1000f;
            return avatar;
        }

        protected virtual void Awake()
        {
            this.timersManager = new TimersManager(this);
            this.IsRagdoll = false;
            // Explicit cast: the object's first Collider must be a CapsuleCollider, or an
            // InvalidCastException is thrown here.
            this.capsule = (CapsuleCollider) base.GetComponent<Collider>();
            this.startColliderCenter = this.capsule.center;
            this.startColliderHeight = this.capsule.height;
            // Only the x component is read, so a uniform scale on child 0 is assumed when
            // CheckTargeting rewrites all three axes from it.
            this.LocalScaleFactor = base.transform.GetChild(0).localScale.x;
            this.PrefabInfo = base.GetComponent<PrefabInfo>();
            this.TeamMarkerRenderer = this.PrefabInfo.EnemyTeamMarker.GetComponent<Renderer>();
        }

        public void ShowSpawnEffect()
        {
            // Turning the effect off and then on re-runs its enable logic, so it replays even when
            // it is already active.
            this.PrefabInfo.RespawnEffect.SetActive(false);
            this.PrefabInfo.RespawnEffect.SetActive(true);
        }

        public void SetBodyEffect(BodyEffectEnum type, bool state)
        {
            // Sets or clears the type bit according to state, then always rebuilds materials and
            // particles.
            this.currentEffects = this.currentEffects.SetFlag(type, state);
            this.UpdateEffects();
        }

        /// <summary>
        /// Rebuilds every effect from scratch. It deactivates all effect particles and the enemy
        /// marker, collects overlay materials for the current state, and writes each body renderer
        /// as its own first material followed by those overlays. Godlike, Regen and Berserk are
        /// exclusive in that priority order, while Invulnerable stacks. For example,
        /// Regen|Berserk|Invulnerable yields the Regen and Invulnerable overlays.
        /// </summary>
        public void UpdateEffects()
        {
            List<Material> mats = new List<Material>();
            foreach (EffectHolder h in this.PrefabInfo.Effects)
            {
                foreach (GameObject particle in h.Particles)
                {
                    particle.SetActive(false);
                }
            }
            Helper.UpdateActive(this.PrefabInfo.EnemyTeamMarker, false);
            // An avatar is marked as an enemy only when its team is above zero and differs from
            // the local player's team, so team 0 is never marked.
            if ((this.IsInActiveRoom && (this.Player.Team > 0)) && (this.Player.Team != Main.Instance.PhotonClient.LocalPlayer.Team))
            {
                mats.Add(this.PrefabInfo.EnemyTeamMaterial);
                Helper.UpdateActive(this.PrefabInfo.EnemyTeamMarker, true);
            }
            if ((this.currentEffects & BodyEffectEnum.Godlike) == BodyEffectEnum.Godlike)
            {
                mats.Add(this.AddEffectMaterial(BodyEffectEnum.Godlike));
            }
            else if ((this.currentEffects & BodyEffectEnum.Regen) == BodyEffectEnum.Regen)
            {
                mats.Add(this.AddEffectMaterial(BodyEffectEnum.Regen));
            }
            else if ((this.currentEffects & BodyEffectEnum.Berserk) == BodyEffectEnum.Berserk)
            {
                mats.Add(this.AddEffectMaterial(BodyEffectEnum.Berserk));
            }
            // Checked independently of the chain above, so it can add a second overlay.
            if ((this.currentEffects & BodyEffectEnum.Invulnerable) == BodyEffectEnum.Invulnerable)
            {
                mats.Add(this.AddEffectMaterial(BodyEffectEnum.Invulnerable));
            }
            using (List<SkinnedMeshRenderer>.Enumerator skinEnumerator = this.PrefabInfo.BodySkinRenderers.GetEnumerator())
            {
                while (skinEnumerator.MoveNext())
                {
                    SkinnedMeshRenderer rend = skinEnumerator.Current;
                    List<Material> materials = new List<Material>();
                    // Renderer.material returns only the first slot, so overlays left from an
                    // earlier call are dropped and never accumulate.
                    materials.Add(rend.material);
                    materials.AddRange(mats);
                    rend.materials = materials.ToArray();
                }
            }
        }

        private Material AddEffectMaterial(BodyEffectEnum effectType)
        {
            // Each effect type requested here needs an EffectHolder in PrefabInfo.Effects.
            // FirstOrDefault otherwise yields null and the particle loop throws.
            EffectHolder holder = this.PrefabInfo.Effects.FirstOrDefault<EffectHolder>(o => o.Type == effectType);
            foreach (GameObject particle in holder.Particles)
            {
                particle.SetActive(true);
            }
            return holder.EffectMaterial;
        }

        protected virtual void Start()
        {
            // Aim and throw clips go on layer 1 in Blend mode, so they mix over locomotion on the
            // base layer.
            this.PrimaryAnimations = new TargetingAnimations();
            this.PrimaryAnimations.Up = "shoot_up";
            this.PrimaryAnimations.Front = "shoot_front";
            this.PrimaryAnimations.Down = "shoot_down";
            this.GrenadeAnimations = new TargetingAnimations();
            this.GrenadeAnimations.Up = "grenade_up";
            this.GrenadeAnimations.Front = "grenade_front";
            this.GrenadeAnimations.Down = "grenade_down";
            List<string> animations = new List<string>();
            animations.Add("melee_shoot_1");
            animations.AddRange(this.PrimaryAnimations.GetValues());
            animations.AddRange(this.GrenadeAnimations.GetValues());
            using (List<string>.Enumerator enumerator = animations.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string animName = enumerator.Current;
                    this.Animator[animName].blendMode = AnimationBlendMode.Blend;
                    this.Animator[animName].layer = 1;
                    this.Animator[animName].speed = 3f;
                }
            }
            // melee_shoot_1 was already set to speed 3 above; this loop runs later and leaves it
            // at speed 1.
            string[] meleeAnimations = new string[] { "melee_shoot_1", "melee_idle", "melee_run" };
            foreach (string animNameFull in meleeAnimations)
            {
                this.Animator[animNameFull].blendMode = AnimationBlendMode.Blend;
                this.Animator[animNameFull].layer = 1;
                this.Animator[animNameFull].speed = 1f;
            }
            // Runs last, so melee_shoot_1 ends on layer 2 even though both loops put it on layer
            // 1. Every clip named in Start must exist, or the indexer yields null.
            this.Animator["melee_shoot_1"].layer = 2;
            this.Animator["recharge"].layer = 2;
            this.Animator["h_start_jump"].speed = 2f;
        }

        public void TakeDamage(DamageTypeEnum type)
        {
            // Example: two hits in quick succession give 0.15 and then 0.30, clamped to 0.25.
            this.damageStopDuration = Mathf.Clamp(this.damageStopDuration + 0.15f, 0f, 0.25f);
        }

        private void FixedUpdate()
        {
            // Reapplies the primary aim blend every physics step so the pose follows the smoothed
            // shooting vector.
            this.CheckTargetingSafe(this.PrimaryAnimations);
        }

        protected virtual void Update()
        {
            if (!this.IsRagdoll)
            {
                // The ease factor is deltaTime times 20. At 60 fps that is about 0.33, covering a
                // third of the remaining gap per frame; below 20 fps the factor passes 1, Lerp
                // clamps it, and the transform snaps to Position.
                base.transform.position = Vector3.Lerp(base.transform.position, this.Position, Time.deltaTime * 20f);
                using (List<Jetpack>.Enumerator enumerator = this.PrefabInfo.Jetpacks.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        // Jetpack visuals receive double the logical force.
                        enumerator.Current.SetPower(this.JetpackForce * 2f);
                    }
                }
                this.CheckPositionAnimations();
                if (this.LaserRay != null)
                {
                    // The ray points along the shooting vector and is mirrored by the sign of x;
                    // when x is exactly zero the previous scale is kept.
                    this.LaserRay.rotation = Quaternion.FromToRotation(Vector3.right, this.ShootingVector);
                    if (this.ShootingVector.x > 0f)
                    {
                        Helper.UpdateLocalScale(this.LaserRay, Vector3.one);
                    }
                    if (this.ShootingVector.x < 0f)
                    {
                        Helper.UpdateLocalScale(this.LaserRay, -Vector3.one);
                    }
                }
                // Once per grenade hold: play the pin sound at the ragdoll head and show the
                // primary slot. The latch clears when the grenade leaves the hand.
                if (this.IsGrenadeInHand && !this.alreadyPulledRing)
                {
                    this.alreadyPulledRing = true;
                    EffectManager.PlayWorldSoundByName(this.customizator.RagdollHead.gameObject, "pin_pull", 1f);
                    this.SwapGun(WeaponSlotEnum.Primary);
                }
                if (!this.IsGrenadeInHand)
                {
                    this.alreadyPulledRing = false;
                }
                // Decays by a deltaTime*3 fraction each frame, about 5% per frame at 60 fps, so it
                // never reaches exactly zero.
                this.damageStopDuration = Mathf.Lerp(this.damageStopDuration, 0f, Time.deltaTime * 3f);
                // Runs scheduled tasks such as the delayed flare hide from ShowGunFlare; while
                // ragdolled these tasks are not serviced.
                this.timersManager.Service();
            }
        }

        /// <summary>
        /// With instant set, the avatar teleports. Otherwise only the target is stored and Update
        /// eases toward it. Either way CheckPositionAnimations estimates velocity from this target,
        /// not from the eased transform.
        /// </summary>
        public void SetLocalPosition(Vector3 pos, bool instant = true)
        {
            this.Position = pos;
            if (instant)
            {
                base.transform.position = pos;
            }
        }

        /// <summary>
        /// Skips aiming outside a started room or before clips exist, and logs any exception
        /// instead of letting it escape FixedUpdate or Shoot.
        /// </summary>
        private void CheckTargetingSafe(TargetingAnimations t)
        {
            try
            {
                if (!this.IsInActiveRoom)
                {
                    return;
                }
                if (this.Animator == null)
                {
                    return;
                }
                if (base.transform == null)
                {
                    return;
                }
                if (this.Animator.GetClipCount() == 0)
                {
                    return;
                }
                this.CheckTargeting(t);
            }
            catch (NullReferenceException nullException)
            {
                // The warning adds the animation clip count to the message and stack trace.
                object[] args = new object[] { nullException.Message, nullException.StackTrace, this.Animator.GetClipCount() };
                Debug.LogWarningFormat("{0}\r\n{1}\r\nAnimator.GetClipCount() {2}", args);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Mirrors the model by the sign of the shooting x, keeping the last facing when x is zero,
        /// then weights the up, front and down clips of the given set. A zero fade length makes
        /// each Blend apply its weight at once.
        /// </summary>
        private void CheckTargeting(TargetingAnimations t)
        {
            if (this.ShootingVector.x < 0f)
            {
                Helper.UpdateLocalScale(base.transform.GetChild(0), (-Vector3.one * this.LocalScaleFactor));
                base.transform.GetChild(0).eulerAngles = new Vector3(0f, 66.8f, 180f);
            }
            if (this.ShootingVector.x > 0f)
            {
                Helper.UpdateLocalScale(base.transform.GetChild(0), (Vector3.one * this.LocalScaleFactor));
                base.transform.GetChild(0).eulerAngles = new Vector3(0f, 107f, 0f);
            }
            // Synchronises the timing of the clips on the aim layer.
            this.Animator.SyncLayer(1);
            // While the melee slot is active, the aim clips are not reweighted.
            if (this.currentActiveSlot != WeaponSlotEnum.Melee)
            {
                // Vector2.Angle is unsigned, 0 to 180 from +x, and the modulo folds it to a 0..1
                // fraction. Examples: (1,1) gives 45° and weight 0.5; (-1,0.3) gives about 163.3°
                // and weight about 0.815.
                float angle = Vector2.Angle(Vector2.right, this.ShootingVector);
                float weight = (angle % 90f) / 90f;
                float threshold = 0.001f;
                // Components within 0.001 of zero count as zero, so a nearly flat or nearly
                // vertical vector falls into a pure pose.
                if (this.ShootingVector.x > threshold)
                {
                    if (this.ShootingVector.y > threshold)
                    {
                        this.Animator.Blend(t.Up, weight, 0f);
                        this.Animator.Blend(t.Front, 1f - weight, 0f);
                        this.Animator[t.Down].weight = 0f;
                    }
                    else if (this.ShootingVector.y < -threshold)
                    {
                        this.Animator[t.Up].weight = 0f;
                        this.Animator.Blend(t.Front, 1f - weight, 0f);
                        this.Animator.Blend(t.Down, weight, 0f);
                    }
                    else
                    {
                        this.Animator[t.Up].weight = 0f;
                        this.Animator.Blend(t.Front, 1f - weight, 0f);
                        this.Animator[t.Down].weight = 0f;
                    }
                }
                else if (this.ShootingVector.x < -threshold)
                {
                    if (this.ShootingVector.y > threshold)
                    {
                        // On the left side the angle is measured from +x, so the weights swap
                        // roles. For (-1,0.3), Up gets about 0.185 and Front about 0.815.
                        this.Animator.Blend(t.Up, 1f - weight, 0f);
                        this.Animator.Blend(t.Front, weight, 0f);
                        this.Animator[t.Down].weight = 0f;
                    }
                    else if (this.ShootingVector.y < -threshold)
                    {
                        this.Animator[t.Up].weight = 0f;
                        this.Animator.Blend(t.Front, weight, 0f);
                        this.Animator.Blend(t.Down, 1f - weight, 0f);
                    }
                    else
                    {
                        this.Animator[t.Up].weight = 0f;
                        this.Animator.Blend(t.Front, 1f, 0f);
                        this.Animator[t.Down].weight = 0f;
                    }
                }
                else if (this.ShootingVector.y > threshold)
                {
                    // A vertical vector plays only the up or down pose at full weight.
                    this.Animator.Blend(t.Up, 1f, 0f);
                    this.Animator[t.Front].weight = 0f;
                    this.Animator[t.Down].weight = 0f;
                }
                else if (this.ShootingVector.y < -threshold)
                {
                    this.Animator[t.Up].weight = 0f;
                    this.Animator[t.Front].weight = 0f;
                    this.Animator.Blend(t.Down, 1f, 0f);
                }
                else
                {
                    this.Animator[t.Up].weight = 0f;
                    this.Animator.Blend(t.Front, 1f, 0f);
                    this.Animator[t.Down].weight = 0f;
                }
            }
        }

        /// <summary>
        /// Also disables the capsule, so a hidden avatar stops producing collisions and trigger
        /// events.
        /// </summary>
        public void ChangeVisible(bool isVisible)
        {
            this.capsule.enabled = isVisible;
            using (List<SkinnedMeshRenderer>.Enumerator enumerator = this.PrefabInfo.BodySkinRenderers.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Helper.UpdateEnabled(enumerator.Current, isVisible);
                }
            }
            using (List<Jetpack>.Enumerator jetpackEnumerator = this.PrefabInfo.Jetpacks.GetEnumerator())
            {
                while (jetpackEnumerator.MoveNext())
                {
                    jetpackEnumerator.Current.gameObject.SetActive(isVisible);
                }
            }
            // The renderers are those collected by the most recent EquipGun.
            Action<Renderer> action = o => o.enabled = isVisible;
            this.weaponRenderers.ForEach(action);
        }

        public void EquipNewArmor(ArmorItem item)
        {
            this.customizator.EquipNewArmor(item);
        }

        /// <summary>
        /// Flares and effects are set up before renderers are gathered, so the flash parented to
        /// the gun is included in the new list.
        /// </summary>
        public WeaponPrefabInfo EquipGun(WeaponItem weapon)
        {
            WeaponPrefabInfo info = this.customizator.EquipGun(weapon);
            this.UpdateFlares(info, weapon);
            // The list is replaced rather than appended, so ChangeVisible reaches only the latest
            // gun's hierarchy.
            this.weaponRenderers = new List<Renderer>();
            this.weaponRenderers.AddRange(info.transform.parent.GetComponentsInChildren<Renderer>());
            return info;
        }

        /// <summary>
        /// Does nothing, not even recording the slot, unless Animator, Player and Player.Weapons
        /// are set. Example: choosing Primary stops the melee clips, hides the swipe effect, and
        /// activates only the Primary weapon object.
        /// </summary>
        public void SwapGun(WeaponSlotEnum slot)
        {
            if (this.Animator != null)
            {
                if (this.Player != null)
                {
                    if (this.Player.Weapons != null)
                    {
                        // Leaving melee stops its idle, run and attack clips so they no longer
                        // blend over the new pose.
                        if (slot != WeaponSlotEnum.Melee)
                        {
                            this.Animator.Stop("melee_shoot_1");
                            this.Animator.Stop("melee_idle");
                            this.Animator.Stop("melee_run");
                        }
                        if (this.meleeEffectInstance != null)
                        {
                            this.meleeEffectInstance.gameObject.SetActive(slot == WeaponSlotEnum.Melee);
                        }
                        // Choosing Grenade leaves the weapon objects as they were and only records
                        // the slot.
                        if (slot != WeaponSlotEnum.Grenade)
                        {
                            using (Dictionary<WeaponSlotEnum, PlayerWeaponInstance>.Enumerator enumerator = this.Player.Weapons.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    KeyValuePair<WeaponSlotEnum, PlayerWeaponInstance> pair = enumerator.Current;
                                    if ((pair.Value != null) && (pair.Value.Info.gameObject != null))
                                    {
                                        // No weapon in the Grenade slot is shown by this loop,
                                        // even when it matches the requested slot.
                                        pair.Value.Info.gameObject.SetActive((pair.Key == slot) && (pair.Key != WeaponSlotEnum.Grenade));
                                    }
                                }
                            }
                        }
                        // Recorded slot read by CheckTargeting and CheckPositionAnimations to pick
                        // melee poses.
                        this.currentActiveSlot = slot;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares a newly equipped weapon object: a melee swipe effect or the reused muzzle
        /// light, a laser ray for a local sniper, removal of its Rigidbody, and hidden flares.
        /// </summary>
        protected void UpdateFlares(WeaponPrefabInfo info, WeaponItem item)
        {
            if (item.StuffWeapon.DamageType == DamageTypeEnum.Melee)
            {
                // Any previous swipe instance is destroyed before a new one is built.
                UnityEngine.Object.Destroy(this.meleeEffectInstance);
                MeleePrefabInfo meleeInfo = (MeleePrefabInfo) info;
                if ((meleeInfo != null) && (meleeInfo.SwipePrefab != null))
                {
                    this.meleeEffectInstance = UnityEngine.Object.Instantiate<GameObject>(meleeInfo.SwipePrefab);
                    // The swipe is attached under a fixed bone path in the model and reset to that
                    // bone's local origin, rotation and unit scale.
                    this.meleeEffectInstance.transform.parent = base.transform.FindChild("radical_model/zero/bedro/flat");
                    this.meleeEffectInstance.transform.localRotation = Quaternion.identity;
                    this.meleeEffectInstance.transform.localPosition = Vector3.zero;
                    this.meleeEffectInstance.transform.localScale = Vector3.one;
                    meleeInfo.EffectInstance = this.meleeEffectInstance;
                    // Starts at zero duration; Shoot later sets it from the weapon cooldown.
                    meleeInfo.SetDuration(0f);
                }
            }
            else
            {
                if (this.shootLightFlash == null)
                {
                    // Loaded and instantiated only once, then reused and reparented on later
                    // equips.
                    this.shootLightFlash = UnityEngine.Object.Instantiate(Resources.Load(@"Effects/projectors/shoot_flash_prefab")) as GameObject;
                }
                this.shootLightFlash.SetActive(false);
                if (info != null)
                {
                    this.shootLightFlash.transform.SetParentClear(info.transform);
                }
            }
            // Only the local player's sniper gets a laser. info must then be a GunPrefabInfo for
            // the cast to succeed.
            if ((item.StuffWeapon.DamageType == DamageTypeEnum.Sniper) && this.Player.IsLocal)
            {
                this.AddRayToGun((GunPrefabInfo) info);
            }
            if (info != null)
            {
                // Removing the Rigidbody stops physics from moving the weapon while it is
                // attached.
                UnityEngine.Object.Destroy(info.GetComponent<Rigidbody>());
            }
            this.HideGunFlares();
        }

        /// <summary>
        /// Instantiates a fresh ray on each call and replaces the stored reference; it sits at the
        /// gun's own laser marker, and Update rotates it every frame.
        /// </summary>
        private void AddRayToGun(GunPrefabInfo info)
        {
            this.LaserRay = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>(@"Effects/ray/prefab")).transform;
            this.LaserRay.parent = info.transform;
            this.LaserRay.localScale = Vector3.one;
            this.LaserRay.localPosition = info.LaserRay.localPosition;
            this.LaserRay.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
        }

        /// <summary>
        /// Does nothing outside a started room or when the slot has no weapon info. Otherwise it
        /// shows the slot's weapon and plays the shot for that slot.
        /// </summary>
        public virtual void Shoot(Vector3 position, Vector2 direction, WeaponSlotEnum slot)
        {
            if (this.IsInActiveRoom && (this.Animator != null))
            {
                if ((this.Player != null) && (this.Player.Weapons[slot] != null))
                {
                    if (this.Player.Weapons[slot].Info != null)
                    {
                        // Swapping first means the firing weapon is the one shown when the
                        // animation starts.
                        this.SwapGun(slot);
                        if (slot == WeaponSlotEnum.Grenade)
                        {
                            // Stops every primary and grenade aim clip, then applies the grenade
                            // aim blend once.
                            Action<string> action = o => this.Animator.Stop(o);
                            this.PrimaryAnimations.GetValues().ForEach(action);
                            action = o => this.Animator.Stop(o);
                            this.GrenadeAnimations.GetValues().ForEach(action);
                            this.CheckTargetingSafe(this.GrenadeAnimations);
                        }
                        if (slot == WeaponSlotEnum.Melee)
                        {
                            // The swing speed scales inversely with cooldown. A cooldown of 0.3
                            // gives speed 2; a cooldown of 1.2 gives 0.5.
                            this.Animator["melee_shoot_1"].speed = 0.6f / this.Player.GetActualCooldown(slot);
                            (this.Player.Weapons[slot].Info as MeleePrefabInfo).SetDuration(this.Player.GetActualCooldown(slot));
                            // Stopping before the cross-fade restarts the swing from its first
                            // frame even if a swing is still playing.
                            this.Animator.Stop("melee_shoot_1");
                            this.Animator.CrossFade("melee_shoot_1", 0.15f);
                        }
                        if (slot == WeaponSlotEnum.Primary)
                        {
                            if (this.shootLightFlash != null)
                            {
                                this.shootLightFlash.transform.SetParentClear(this.Player.Weapons[slot].Info.transform);
                                // The flash is placed at the shot origin, offset by the direction
                                // in x and y and by 4 in z.
                                this.shootLightFlash.transform.position = position + new Vector3(direction.x, direction.y, 4f);
                                this.shootLightFlash.GetComponent<ProjectorBehaviour>().FixScaleParent = base.transform.GetChild(0);
                                // Toggling off and on restarts the flash for every shot.
                                this.shootLightFlash.SetActive(false);
                                this.shootLightFlash.SetActive(true);
                            }
                            // Stopping the aim clips and reblending restarts the firing pose for
                            // this shot.
                            Action<string> stopPrimary = o => this.Animator.Stop(o);
                            this.PrimaryAnimations.GetValues().ForEach(stopPrimary);
                            this.CheckTargetingSafe(this.PrimaryAnimations);
                            this.ShowGunFlare();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables one random flare on the primary gun and schedules HideGunFlares 0.1 seconds
        /// later through the timer manager.
        /// </summary>
        private void ShowGunFlare()
        {
            if (((this.Player != null) && (this.Player.Weapons != null)) && ((this.Player.Weapons[WeaponSlotEnum.Primary] != null) && (this.Player.Weapons[WeaponSlotEnum.Primary].Info != null)))
            {
                GunPrefabInfo gunInfo = this.Player.Weapons[WeaponSlotEnum.Primary].Info as GunPrefabInfo;
                if ((gunInfo != null) && (gunInfo.flares.Length > 0))
                {
                    // Random.Range with integers excludes the upper bound, so the index stays
                    // between 0 and Length-1.
                    gunInfo.flares[UnityEngine.Random.Range(0, gunInfo.flares.Length)].enabled = true;
                    this.timersManager.AddTask(0.1f, new Action(this.HideGunFlares));
                }
            }
        }

        /// <summary>
        /// Hides the flares of whatever weapon currently sits in the Primary slot, which may differ
        /// from a weapon just passed to UpdateFlares.
        /// </summary>
        private void HideGunFlares()
        {
            if (((this.Player != null) && (this.Player.Weapons[WeaponSlotEnum.Primary] != null)) && (this.Player.Weapons[WeaponSlotEnum.Primary].Info != null))
            {
                this.HideGunFlares(this.Player.Weapons[WeaponSlotEnum.Primary].Info);
            }
        }

        /// <summary>
        /// Disables every flare renderer on a gun; non-gun weapons are left alone.
        /// </summary>
        private void HideGunFlares(WeaponPrefabInfo info)
        {
            if (info != null)
            {
                GunPrefabInfo gunInfo = info as GunPrefabInfo;
                if ((gunInfo != null) && (gunInfo.gameObject != null))
                {
                    foreach (Renderer renderer in gunInfo.flares)
                    {
                        renderer.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses locomotion clips from the target Position rather than the eased transform.
        /// Samples closer than 0.05 units to the last moving sample count as standing. Otherwise
        /// the clip is chosen by grounded state, smoothed horizontal speed, crouch input and
        /// whether movement faces the aim.
        /// </summary>
        protected virtual void CheckPositionAnimations()
        {
            // The ray starts 0.5 above the pivot and reaches 1 unit down the Level layer, so
            // ground within 0.5 below the pivot counts as grounded.
            this.IsGrounded = Physics.Raycast(new Ray(base.transform.position + (Vector3.up * 0.5f), Vector3.down), 1f, Helper.GetLayerMask(LayerEnum.Level));
            Vector3 planePosition = new Vector3(this.Position.x, this.Position.y, 0f);
            Vector3 delta = planePosition - this.lastPosition;
            float elapsed = Time.time - this.lastTimePositionChange;
            // Raw velocity is displacement over the time since the last moving sample, eased by
            // deltaTime*3. For example, 0.2 units in 0.05 s gives 4 units/s before smoothing.
            this.currentVelocity = Vector3.Lerp(this.currentVelocity, delta / elapsed, Time.deltaTime * 3f);
            // The collider height changes only in this standing branch.
            if (Vector3.Distance(planePosition, this.lastPosition) < 0.05f)
            {
                if ((Time.time - this.lastTimePositionChange) > 0.1f)
                {
                    // After 0.1 s at rest, the idle or crouch pose is applied unless the avatar is
                    // airborne with non-negative vertical input. Input below -0.7 means crouch.
                    if ((this.MovingVector.y <= 0f) || this.IsGrounded)
                    {
                        if (this.MovingVector.y < -0.7f)
                        {
                            this.ResizeCollider(true);
                            this.Animator.CrossFade("sit", 0.15f);
                            if (this.currentActiveSlot == WeaponSlotEnum.Melee)
                            {
                                this.Animator.CrossFade("melee_idle", 0.15f);
                            }
                        }
                        else
                        {
                            this.ResizeCollider(false);
                            this.Animator.CrossFade("idle", 0.15f);
                            if (this.currentActiveSlot == WeaponSlotEnum.Melee)
                            {
                                this.Animator.CrossFade("melee_idle", 0.15f);
                            }
                        }
                    }
                }
            }
            else
            {
                // Only horizontal speed picks the gait.
                float speed = Mathf.Abs(this.currentVelocity.x);
                bool isMovingForward = true;
                if (((this.ShootingVector.x < 0f) && (delta.x > 0f)) || ((this.ShootingVector.x > 0f) && (delta.x < 0f)))//"sit run while targeting back" fix
                {
                    isMovingForward = false;
                }
                float speedWeight = 0.15f;
                // Landing speed sets the post-fall crouch window, 0 to 0.2 s. A landing at y -10
                // gives 1 and 0.2 s; -2.5 gives 0.5 and 0.1 s; a landing at zero or upward speed
                // gives no window.
                float groundDuration01 = Mathf.Clamp01(this.groundVelocity.y / -5f);
                bool isRecentlyFall = this.GroundDuration < (groundDuration01 * 0.2f);
                if (isRecentlyFall)
                {
                    speed *= 0.5f;
                }
                if (this.IsGrounded)
                {
                    // With MaxPlayerSpeed 4: below 0.4 is idle or sit, below 2.8 is walk or creep,
                    // otherwise run. During a recent fall the speed is halved and crouch clips are
                    // forced.
                    if (speed < (this.MaxPlayerSpeed * 0.1f))
                    {
                        if ((this.MovingVector.y < -0.7f) || isRecentlyFall)
                        {
                            this.Animator.CrossFade("sit", speedWeight);
                        }
                        else
                        {
                            this.Animator.CrossFade("idle", speedWeight);
                            if (this.currentActiveSlot == WeaponSlotEnum.Melee)
                            {
                                this.Animator.CrossFade("melee_idle", speedWeight);
                            }
                        }
                    }
                    else if ((speed < (this.MaxPlayerSpeed * 0.7f)) || isRecentlyFall)
                    {
                        if ((this.MovingVector.y < -0.7f) || isRecentlyFall)
                        {
                            if (isMovingForward)
                            {
                                this.Animator.CrossFade("sit_creep", speedWeight);
                                // Clip speed follows movement speed; 2 units/s plays walk or creep
                                // at 1.5.
                                this.Animator["sit_creep"].speed = speed * 0.75f;
                            }
                            else
                            {
                                this.Animator.CrossFade("sit_creep_back", speedWeight);
                                this.Animator["sit_creep_back"].speed = speed * 0.75f;
                            }
                        }
                        else if (isMovingForward)
                        {
                            this.Animator.CrossFade("walk", speedWeight);
                            this.Animator["walk"].speed = speed * 0.75f;
                        }
                        else
                        {
                            this.Animator.CrossFade("walk_back", speedWeight);
                            this.Animator["walk_back"].speed = speed * 0.75f;
                        }
                    }
                    else if (isMovingForward)
                    {
                        this.Animator.CrossFade("run", speedWeight);
                        // Run clips use a quarter of movement speed; 3.5 units/s plays at 0.875.
                        this.Animator["run"].speed = speed * 0.25f;
                        if (this.currentActiveSlot == WeaponSlotEnum.Melee)
                        {
                            this.Animator.Play("melee_run");
                            this.Animator["melee_run"].speed = speed * 0.25f;
                        }
                    }
                    else
                    {
                        this.Animator.CrossFade("run_back", speedWeight);
                        this.Animator["run_back"].speed = speed * 0.25f;
                    }
                }
                else
                {
                    // Within 0.3 s of leaving the ground, with up input above 0.5, the jump start
                    // snaps in with no fade. Otherwise jetpack force selects fly, else fall.
                    if ((this.JumpDuration < 0.3f) && (this.MovingVector.y > 0.5f))
                    {
                        this.Animator.CrossFade("h_start_jump", 0f);
                    }
                    else if (this.JetpackForce > 0f)
                    {
                        this.Animator.CrossFade("fly", 0.5f);
                    }
                    else
                    {
                        this.Animator.CrossFade("h_fall", 0.3f);
                    }
                }
                // Updated only on moving samples, so while standing the elapsed time keeps growing
                // and the velocity estimate falls toward zero.
                this.lastTimePositionChange = Time.time;
                this.lastPosition = planePosition;
            }
        }

        /// <summary>
        /// Scales the capsule center and height together. With center (0,1,0) and height 2, sitting
        /// gives center (0,0.75,0) and height 1.5, keeping the bottom at 0 and lowering the top
        /// from 2 to 1.5.
        /// </summary>
        private void ResizeCollider(bool isSit)
        {
            if (this.IsSitting != isSit)//small optimization to avoid unnecessary resest
            {
                this.IsSitting = isSit;
                float sitFactor = 0.75f;
                if (isSit)
                {
                    this.capsule.center = this.startColliderCenter * sitFactor;
                    this.capsule.height = this.startColliderHeight * sitFactor;
                }
                else
                {
                    this.capsule.center = this.startColliderCenter;
                    this.capsule.height = this.startColliderHeight;
                }
            }
        }

        /// <summary>
        /// Picks a ragdoll style from the damage, enables the ragdoll, and pushes its bodies with
        /// an impulse.
        /// </summary>
        public void DieAnimationStart(DamageTypeEnum mode, bool headshot, Vector3 vector, BasePlayer killer, BasePlayer victim)
        {
            RagdollTypeEnum ragdollType = RagdollTypeEnum.Default;
            // Explosive kill types, or a killer with the BloodyMess perk, give a 5% chance of Beef
            // and WeakBones otherwise. Headshots give a 5% chance of Decapitation and RocketHead
            // otherwise.
            bool isBloodyMess = ((killer != null) && (killer is GamePlayer)) && ((killer as GamePlayer).ActivePerks & PerkTypeEnum.BloodyMess) == PerkTypeEnum.BloodyMess;
            if (((isBloodyMess || (mode == DamageTypeEnum.HandGrenade)) || (mode == DamageTypeEnum.Launcher)) || (mode == DamageTypeEnum.LandMine))
            {
                if (UnityEngine.Random.value < 0.05f)
                {
                    ragdollType = RagdollTypeEnum.Beef;
                }
                else
                {
                    ragdollType = RagdollTypeEnum.WeakBones;
                }
            }
            else if (headshot)
            {
                if (UnityEngine.Random.value < 0.05f)
                {
                    ragdollType = RagdollTypeEnum.Decapitation;
                }
                else
                {
                    ragdollType = RagdollTypeEnum.RocketHead;
                }
            }
            // With blood disabled every death uses the default ragdoll, whatever was chosen above.
            if (!Options.IsBloodEnabled)
            {
                ragdollType = RagdollTypeEnum.Default;
            }
            this.RagdollEnable(true, ragdollType);
            // Example: vector (3,4,0) normalises to (0.6,0.8,0) and becomes an impulse of (6,8,0).
            Vector3 force = vector.normalized * 10f;
            if (ragdollType == RagdollTypeEnum.RocketHead)
            {
                this.customizator.RagdollHead.GetComponent<Rigidbody>().AddForce(force, ForceMode.Impulse);
            }
            foreach (Rigidbody rigidbody in this.customizator.GetRagdollRigidbodies())
            {
                // Explosive modes treat vector as the explosion position, with force 20 and radius
                // 30. Other modes treat it as a push direction.
                if (Helper.IsExplosiveDamageType(mode))
                {
                    rigidbody.AddExplosionForce(20f, vector, 30f, 0f, ForceMode.Impulse);
                }
                else
                {
                    rigidbody.AddForce(force, ForceMode.Impulse);
                }
            }
        }

        /// <summary>
        /// Forwards trigger contacts to the subscriber, if any.
        /// </summary>
        private void OnTriggerEnter(Collider collider)
        {
            if (this.OnTriggerEnterEvent != null)
            {
                this.OnTriggerEnterEvent(collider);
            }
        }

        /// <summary>
        /// Entering ragdoll hides the primary gun's flares and disables the team marker and
        /// capsule; leaving ragdoll re-enables both. IsRagdoll also gates all per-frame work in
        /// Update.
        /// </summary>
        public virtual void RagdollEnable(bool enable, RagdollTypeEnum type = RagdollTypeEnum.Default)
        {
            if (enable)
            {
                this.HideGunFlares();
            }
            // The marker renderer is toggled independently of UpdateEffects, which toggles the
            // marker object itself.
            Helper.UpdateEnabled(this.TeamMarkerRenderer, !enable);
            this.capsule.enabled = !enable;
            this.IsRagdoll = enable;
            this.customizator.RagdollSwap(enable, type);
        }
    }
}
