/*
 * A pooled projectile that, once armed by Set, moves each frame while the room's game is started.
 * It pulls its velocity downward by the weapon's bullet mass and damps it toward zero. It then
 * casts a ray over the recent stretch of its path and either stops at the first blocking level
 * surface or hittable player, or moves on. A short history of positions, at most 10, supplies the
 * start of that cast. The list of players already hit is reset in Set, so one bullet damages each
 * player at most once.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace DalriVex.FlatArmy
{
    public class Bullet : Charge
    {
        /// <summary>
        /// Recorded positions, newest last; the first entry is the spawn point from Set.
        /// </summary>
        private List<Vector3> positions;
        private List<DamageBody> hittedPlayers;
        public override void Set (Vector3 position, Vector3 direction, BasePlayer shooter, PlayerWeaponInstance instance, float damageMod)
        {
            base.Set(position, direction, shooter, instance, damageMod);
            positions = new List<Vector3>();
            positions.Add(position);

            hittedPlayers = new List<DamageBody>();
        }

        public override void Update()
        {
            base.Update();
            if (!Visible) { return; }
            if (stopped) { return; }
            if (Owner == null) { return; }
            if (Main.Instance.PhotonClient == null || Main.Instance.PhotonClient.CurrentRoom == null || Main.Instance.PhotonClient.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started) { return; }
           
            // Bullet mass acts as the strength of a downward pull, so a heavier bullet drops
            // faster; the added amount scales with frame time, keeping the drop frame-rate
            // independent.
            Velocity += Vector3.down * instance.Item.StuffWeapon.BulletMass * Time.deltaTime;
            // Drag: at 60 fps the lerp factor is about 0.0042, so velocity loses roughly 0.4% of
            // itself per frame.
            Velocity = Vector3.Lerp(Velocity, Vector3.zero, Time.deltaTime * 0.25f);

            transform.rotation = Quaternion.LookRotation(Velocity.normalized, Vector3.up);
            Vector3 newPositionMove = Velocity * Time.deltaTime;

            // The cast starts two recorded steps back rather than at the current position, so
            // consecutive frames' segments overlap; hittedPlayers keeps a player found again in
            // the overlap from being damaged twice.
            Vector3 prevPos = GetPreviousPosition();
            Vector3 newPos = transform.position + newPositionMove;
            Vector3 casterVec = newPos - prevPos;

            Debug.DrawLine(prevPos, newPos, Color.red);

            // Ragdoll and Trash hits fall into the final else branch, which only spawns an effect
            // and lets the bullet continue.
            int layerMask = Helper.GetLayerMask(LayerEnum.Level, LayerEnum.Player, LayerEnum.Ragdoll, LayerEnum.Trash);
            bool end = false;
            Vector3 endPos = Vector3.zero;
            // Hits along the step are taken nearest first (RaycastAll returns them in no set
            // order), and the first wall or player that stops the bullet ends the step.
            foreach (RaycastHit hit in Physics.RaycastAll(prevPos, casterVec.normalized, casterVec.magnitude, layerMask).OrderBy(h => h.distance))
            {
                if (end)
                {
                    break;
                }
                if (hit.transform.gameObject.IsOnLayer(LayerEnum.Level))
                {
                    // A level hit that IsRicochet reports as a ricochet does not end the step, so
                    // later hits along the cast are still examined.
                    if (!IsRicochet(hit, newPositionMove))
                    {
                        EffectManager.SpawnWallHit(hit.point, hit.normal, instance.Info.WallEffectPrefab);
                        end = true;
                        endPos = hit.point;
                    }
                }
                else if (hit.transform.gameObject.IsOnLayer(LayerEnum.Player))
                {
                    // Hits on the shooter's own body are skipped.
                    bool isOwnBody = Owner != null && (Owner.GameObject != null) && (Owner.GameObject == hit.transform.gameObject);
                    if (!isOwnBody)
                    {
                        DamageBody hittedPlayer = hit.transform.GetComponent<DamageBody>();
                        if (hittedPlayer != null && !hittedPlayers.Contains(hittedPlayer) && hittedPlayer.Player.CanHitBy(Owner))
                        {
                            DamageHitInfo info = new DamageHitInfo();
                            // Stored relative to the DamageBody's transform; GamePlayer.TakeDamage
                            // adds it back to the player's position to place the flesh effect.
                            info.LocalPoint = hit.point - hittedPlayer.transform.position;
                            info.Velocity = Velocity;
                            info.PlayerEffectPrefab = instance.Info.PlayerEffectPrefab;
                            hittedPlayer.Player.TakeDamage(Owner, Velocity.normalized, Damage, instance.Item.StuffWeapon.DamageType, instance.Item.StuffId, info);
                           
                            hittedPlayers.Add(hittedPlayer);
                            end = true;
                            endPos = hit.point;
                        }
                    }
                }
                else
                {
                    SpawnHitEffect(hit);
                }
            }

            if(end)
            {
                // On a hit the bullet is neither advanced nor recorded; Stop receives the hit
                // point instead.
                Stop(endPos);
            }
            else
            {
                transform.position += newPositionMove;
                positions.Add(transform.position);
            }

            // Only the last three entries are ever read, so trimming to 10 bounds the list without
            // affecting the cast.
            if (positions.Count > 10)
            {
                positions.RemoveAt(0);
            }
        }

        /// <summary>
        /// With at least three entries this returns the one two steps before the newest; otherwise
        /// the newest. Example: right after Set, Count is 1 and the spawn point is returned; after
        /// two moves, Count is 3 and positions[0] is returned.
        /// </summary>
        private Vector3 GetPreviousPosition()
        {
            if (positions.Count > 2)
            {
                return positions[positions.Count - 3];
            }
            else
            {
                return positions.Last();
            }
        }
    }
}
