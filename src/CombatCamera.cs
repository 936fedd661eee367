/*
 * Moves the main orthographic camera each frame. It sizes the view to the screen aspect, follows
 * the local avatar with lag and an aim lead, zooms out while sniping, clamps to the level's camera
 * limit, and adds a shake offset. ShakeInfo turns a shake type into a power, a swing count and
 * speeds. Shake accepts a request only if it is stronger than the running shake. SetNewShakeTarget
 * then alternates the target between an outer point and the centre, reducing power after each
 * outward swing until no swings are left.
 */
using UnityEngine;
using DalriVex.FlatArmy;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Power is the length of the first outward offset in world units. Velocity and
    /// VelocityOnReturn are the move speeds per second out from the centre and back to it.
    /// </summary>
    public class ShakeInfo
    {
        public ShakeInfo(ShakeTypes type)
        {
            switch (type)
            {
                case ShakeTypes.Recoil:
                    Init(0.025f, 2, 20f, 2f);
                    break;
                case ShakeTypes.Explosion:
                    // The three-argument Init uses the same speed for the return to centre as for
                    // the outward move.
                    Init(0.30f, 6, 80);
                    break;
                case ShakeTypes.SniperRecoil:
                    Init(0.1f, 2, 20f, 3f);
                    break;
                default:
                    // Unknown types get zero power, so Shake does not accept them: force can't
                    // exceed the current power, which never goes below zero.
                    Init(0f, 0, 0f);
                    break;
            }
        }

        public float Power
        {
            get;
            set;
        }

        public int NumberOfShakes
        {
            get;
            private set;
        }

        public float Velocity
        {
            get;
            private set;
        }

        public float VelocityOnReturn
        {
            get;
            private set;
        }

        void Init(float newShakePower, int newNumberOfShakes, float newVelocity)
        {
            Init(newShakePower, newNumberOfShakes, newVelocity, newVelocity);
        }

        void Init(float newShakePower, int newNumberOfShakes, float newVelocity, float newVelocityOnReturn)
        {
            Power = newShakePower;
            NumberOfShakes = newNumberOfShakes;
            Velocity = newVelocity;
            VelocityOnReturn = newVelocityOnReturn;
        }
    }

    public class CombatCamera : MonoBehaviour
    {
        /// <summary>
        /// The point the shake offset moves toward; zero means it is heading back to the centre.
        /// </summary>
        Vector2 targetVector = new Vector2();
        Vector2 shakeDirection = Vector2.zero;
        Vector3 currentPosition = new Vector3(0, 0, -100);
        Vector3 shootDeltaPos;

        Vector3 bodyPosition;

        Vector2 shakeVector;
        /// <summary>
        /// The ratio shakesToDo / totalShakesToDo scales power down after each outward swing.
        /// </summary>
        int totalShakesToDo;
        int shakesToDo;
        float currentShakePower;
        float shakeVelocity;
        float shakeVelocityOnReturn;

        float snipingTime = 0f;

        /// <summary>
        /// Called when the offset reaches its target. After an outward swing it targets the centre.
        /// At the centre it picks the next outward point, along shakeDirection or in a random
        /// direction, while swings remain.
        /// </summary>
        void SetNewShakeTarget(bool forceOuterCircle = false)
        {
            if (forceOuterCircle || targetVector == Vector2.zero) // Previously it's middle
            {
                if (shakesToDo > 0)
                {
                    if (shakeDirection == Vector2.zero)
                    {
                        targetVector = UnityEngine.Random.insideUnitCircle.normalized;
                    }
                    else
                    {
                        targetVector = shakeDirection.normalized;
                    }
                    targetVector = (targetVector * currentShakePower);
                    shakesToDo--;

                    // Power shrinks on top of itself. An Explosion (0.3, 6 swings) goes out to
                    // 0.3, then 0.25, about 0.167, 0.083, 0.028 and 0.005. The last swing sets
                    // power to 0, so shaking stops once the offset is back at the centre.
                    currentShakePower = currentShakePower * shakesToDo / totalShakesToDo;
                }
            }
            else
            {
                targetVector = Vector2.zero;
            }
        }

        /// <summary>
        /// Assigned in Awake, so the instance that woke most recently is the one returned.
        /// </summary>
        public static CombatCamera Instance { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Uses Recoil counts and speeds, with the power and direction the caller gives, at
        /// distance zero.
        /// </summary>
        public void Shake(Vector2 dir, float power)
        {
            ShakeInfo newShake = new ShakeInfo(ShakeTypes.Recoil);
            newShake.Power = power;
            Shake(newShake, 0, dir);
        }

        public void Shake(ShakeTypes type, float distance = 0, Vector2 direction = new Vector2())
        {
            Shake(new ShakeInfo(type), distance, direction);
        }

        protected void Shake(ShakeInfo shake, float distance, Vector2 direction = new Vector2())
        {
            // Distance cuts power by up to 1 at 10 units. An Explosion at 5 units gives 0.3 - 0.5
            // = -0.2, so any Explosion farther than 3 units is dropped.
            float force = shake.Power - Mathf.Clamp01(distance / 10);

            // A weaker request during a stronger shake is ignored, not combined.
            if (force > currentShakePower)
            {
                currentShakePower = force;
                shakesToDo = totalShakesToDo = shake.NumberOfShakes;

                shakeVelocity = shake.Velocity;
                shakeVelocityOnReturn = shake.VelocityOnReturn;

                shakeVector = new Vector2(0, 0);

                shakeDirection = direction;

                // The forced outward pick is needed because targetVector may still hold an outward
                // point from the previous shake.
                SetNewShakeTarget(true);
            }
        }

        void LateUpdate()
        {
            // Size scales as 1 / aspect, so the visible half-width is always 4 × 1.6 = 6.4 units.
            // A 16:10 screen gets size 4; a 16:9 screen gets about 3.6.
            float nativeAspect = 1.6f;

            float aspectRatio = (float)Screen.width / (float)Screen.height;

            Camera.main.orthographicSize = 4f * nativeAspect / aspectRatio;

            if (Main.Instance.PhotonClient != null
                && Main.Instance.PhotonClient.CurrentRoom != null
                && Main.Instance.PhotonClient.LocalPlayer != null
                && Main.Instance.PhotonClient.LocalPlayer.AttachedAvatar != null)
            {
                var lp = Main.Instance.PhotonClient.LocalPlayer;
                if (lp.Alive)
                {
                    if (Soul.Instance == null) // Must be switching team when resolution changing
                        return;

                    float ZOOM_DURATION = 1.2f;
                    float ZOOM_OVERTIME = 0f;
                    // snipingTime rises in real time up to 1.2 s while sniping and falls five
                    // times faster, so unzooming from full zoom takes 0.24 s.
                    if (Soul.Instance.IsSniping)
                        snipingTime = Mathf.Clamp(snipingTime + Time.deltaTime, 0f, ZOOM_DURATION + ZOOM_OVERTIME);
                    else
                        snipingTime = Mathf.Clamp(snipingTime - Time.deltaTime * 5f, 0f, ZOOM_DURATION + ZOOM_OVERTIME);

                    float zoomPercentProgress = Mathf.Clamp(snipingTime - ZOOM_OVERTIME, 0f, ZOOM_DURATION) / ZOOM_DURATION;

                    // At full zoom the size is multiplied by 1.2, showing 20% more of the level.
                    Camera.main.orthographicSize *= (1f + zoomPercentProgress * 0.2f);

                    var aim = Soul.Instance.InputShootingVector;
                    var aimDistance = aim.magnitude;
                    if (Main.Instance.PhotonClient.LocalPlayer.Alive)
                    {
                        if (zoomPercentProgress > 0f)
                        {
                            // While zooming, the lead along the shooting direction is 2 to 5.3
                            // units, whatever the stick deflection. Otherwise the lead is twice
                            // the aim magnitude. Both ease toward the target at a rate of
                            // deltaTime × 5.
                            shootDeltaPos = Vector2.Lerp(shootDeltaPos, Soul.Instance.ShootingVector.normalized * (2f + zoomPercentProgress * 3.3f), Time.deltaTime * 5f);
                        }
                        else
                        {
                            shootDeltaPos = Vector2.Lerp(shootDeltaPos, aimDistance * Soul.Instance.ShootingVector.normalized * 2f, Time.deltaTime * 5f);
                        }
                    }
                    else
                    {
                        shootDeltaPos = Vector2.Lerp(shootDeltaPos, Vector2.zero, Time.deltaTime * 1f);
                    }

                    var avatarPos = Soul.Instance.transform.position;
                    // A z of -100 keeps the camera in front of the flat scene.
                    avatarPos.z = -100;
                    bodyPosition = Vector3.Lerp(bodyPosition, avatarPos, Time.deltaTime * 3f);
                    currentPosition = bodyPosition + shootDeltaPos;

                    // A zero-size CameraLimit means the level sets no limit.
                    if (Level.Instance != null && Level.Instance.CameraLimit.size != Vector2.zero)
                    {
                        Rect limit = Level.Instance.CameraLimit;
                        float orthoSize = Camera.main.orthographicSize;
                        float orthoWidth = Camera.main.orthographicSize * Camera.main.aspect;
                        // The limit rect is treated as centred on limit.x and limit.y. The camera
                        // centre is kept far enough inside that the view edges stay within it.
                        currentPosition.x = Mathf.Clamp(currentPosition.x, limit.x - limit.width / 2 + orthoWidth, limit.x + limit.width / 2 - orthoWidth);
                        currentPosition.y = Mathf.Clamp(currentPosition.y, limit.y - limit.height / 2 + orthoSize, limit.y + limit.height / 2 - orthoSize);
                    }
                }
            }
            

            if (currentShakePower > 0f || shakeVector != Vector2.zero)
            {
                // The exact comparison works because MoveTowards lands exactly on the target once
                // it is within one step.
                if (shakeVector == targetVector)
                {
                    SetNewShakeTarget();
                }
                else
                {
                    // Recoil moves out at 20 units per second but returns at only 2, which gives a
                    // quick kick and a slow settle.
                    var velocity = (targetVector == Vector2.zero) ? shakeVelocityOnReturn : shakeVelocity;

                    shakeVector = Vector3.MoveTowards(shakeVector, targetVector, velocity * Time.deltaTime);
                }
            }

            // Without a live local avatar, currentPosition keeps its last value (at first 0, 0,
            // -100) and shaking still applies.
            Camera.main.transform.position = currentPosition + (Vector3)shakeVector;
        }
    }
}
