/*
 * Runs an acid-rain hazard on a level. Players standing on a button fill a three-second meter, and
 * a full meter starts alarms, rain particles, a looping rain sound and periodic damage to every
 * player inside a box. The button's collision callback keeps the list of players on it. Service
 * then prunes that list, animates the button on each change and moves the meter up or down by
 * elapsed time. It turns the rain on at a full meter and off only once the meter has drained back
 * to zero, while the background tint eases toward translucent green during rain.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace DalriVex.FlatArmy {
    public class AcidCave : Level {
        public ButtonBehaviour button;
        public Animation[] alarms;
        public Voidzone damageZone;
        public ParticleSystem[] rain;
        public Renderer greenBG;
        public Renderer greenProgress;

        public AudioClip buzzer;
        private AudioClip pushSound;

        private AudioSource rainSound;
        private AudioSource progressSound;

        /// <summary>
        /// Players currently touching the button, added once each by OnButtonPushed and cleared of
        /// null or dead entries on every Service call.
        /// </summary>
        private List<BasePlayer> playersOnButton = new List<BasePlayer>();
        /// <summary>
        /// Last seen pressed state, so the button animation and push sound fire only on a change,
        /// not every frame.
        /// </summary>
        private bool prevStatus = false;
        private float damageTime = 0;
        /// <summary>
        /// Seconds of accumulated pressing, held in 0..3; it rises while pressed and falls at the
        /// same rate when released.
        /// </summary>
        private float buttonDuration;
        private bool buttonPushed;
        /// <summary>
        /// True from the frame the meter reaches 3 until it drains back to 0, so a 3 s press starts
        /// the rain and it lasts about 3 s after release.
        /// </summary>
        private bool activeRain;

        private bool isButtonPressed {
            get { return playersOnButton.Count > 0; }
        }

        public override void OnDrawGizmos() {
            base.OnDrawGizmos();

            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(transform.position + damageZone.center, damageZone.size);
        }

        public override void Awake() {
            base.Awake();

            button.onCollision += OnButtonPushed;

            // Starts the tint fully transparent; sharedMaterial changes the material used by every
            // renderer sharing it, not a per-object copy.
            var col = greenBG.sharedMaterial.GetColor("_color");
            col.a = 0f;
            greenBG.sharedMaterial.SetColor("_color", col);

            foreach (var particles in rain) {
                var em = particles.emission;
                em.enabled = false;
            }

            pushSound = Loader.GetSound("pushbutton");

            rainSound = gameObject.AddComponent<AudioSource>();
            rainSound.clip = Loader.GetSound("acidrain");
            rainSound.volume = 0.8f;

            progressSound = gameObject.AddComponent<AudioSource>();
            progressSound.clip = Loader.GetSound("acid_pump");
            progressSound.volume = 0.5f;
            // Both added sources loop, so the Play and Stop calls in Service control them; the
            // push and buzzer sounds go through EffectManager instead.
            progressSound.loop = rainSound.loop = true;
        }

        public override void Service() {
            base.Service();

            playersOnButton = playersOnButton.Where(o => o != null && o.Alive).ToList();

            if (prevStatus != isButtonPressed) {
                this.prevStatus = isButtonPressed;
                button.animaButton.Play(prevStatus ? "push" : "pull");
                // The push sound plays only when the local player is among those on the button
                // after the change.
                if (playersOnButton.Contains(Main.Instance.PhotonClient.LocalPlayer)) {
                    EffectManager.PlayWorldSoundClip(button.gameObject, pushSound, 0.7f);
                }
            }

            if (isButtonPressed) {
                buttonDuration += Time.deltaTime;
                // The pump sound is started only below a full meter and when sound effects are
                // enabled.
                if ((buttonDuration < 3) && !progressSound.isPlaying && Options.SoundEffects) {
                    progressSound.Play();
                }
            } else {
                buttonDuration -= Time.deltaTime;
                if (progressSound.isPlaying) {
                    progressSound.Stop();
                }
            }

            // The clamp makes the full and empty checks below exact; for example 2.99 s plus a
            // 0.05 s frame becomes exactly 3.
            buttonDuration = Mathf.Clamp(buttonDuration, 0, 3);

            // Phase runs from 1 at an empty meter to 0 at a full one; 1.5 s of pressing gives 0.5.
            greenProgress.sharedMaterial.SetFloat("_phase", 1f - (buttonDuration / 3f));

            if (buttonDuration == 3) { //Damage
                if (progressSound.isPlaying) {
                    progressSound.Stop();
                }

                // The buzzer and alarm animations run once per activation, while particles and the
                // rain sound are re-enabled every frame while the meter is full.
                if (!activeRain) {
                    activeRain = true;
                    EffectManager.PlayWorldSoundClip(button.gameObject, buzzer, 0.5f);

                    foreach (var alarm in alarms) {
                        alarm.Play("push");
                    }
                }

                foreach (var particles in rain) {
                    var em = particles.emission;
                    em.enabled = true;
                }

                if (!rainSound.isPlaying && Options.SoundEffects) {
                    rainSound.Play();
                }
            }

            // Only a fully drained meter stops the rain, so a partial release keeps it going.
            if (buttonDuration == 0 && activeRain) { //Stop damage
                activeRain = false;

                foreach (var particles in rain) {
                    var em = particles.emission;
                    em.enabled = false;
                }

                foreach (var alarm in alarms) {
                    alarm.Play("pull");
                }

                if (rainSound.isPlaying) {
                    rainSound.Stop();
                }
            }


            if (activeRain) {
                // damageTime gains elapsed time and loses 1 per hit, giving about one damage tick
                // per second; starting from 0, the first active frame already ticks.
                damageTime += Time.deltaTime;
                if (damageTime > 0) {
                    damageTime -= 1;
                    foreach (var p in Main.Instance.PhotonClient.Players) {
                        if (IsInVoidzone(p.Position)) {
                            // The first player on the button is passed as the damage source, or
                            // null if nobody is on it.
                            p.TakeDamage(playersOnButton.FirstOrDefault(), Vector3.zero, 0.1f, DamageTypeEnum.Healthkit);
                        }
                    }
                }
            }

            var col = greenBG.sharedMaterial.GetColor("_color");
            // Eases the tint alpha toward 0.3 while raining and toward 0 otherwise, closing a
            // fraction of the gap equal to three times the frame time each frame.
            col.a = Mathf.Lerp(col.a, activeRain ? 0.3f : 0f, Time.deltaTime * 3);
            greenBG.sharedMaterial.SetColor("_color", col);
        }

        /// <summary>
        /// Tests only x and y against half the zone size around its offset centre; depth is
        /// ignored.
        /// </summary>
        public bool IsInVoidzone(Vector3 position) {
            var dif = position - (this.transform.position + this.damageZone.center);
            return Mathf.Abs(dif.x) <= (this.damageZone.size.x * 0.5f) && Mathf.Abs(dif.y) <= (this.damageZone.size.y * 0.5f);
        }

        /// <summary>
        /// Collision callback from the button: status true adds the touching avatar's player
        /// without duplicates, and false removes it. Objects off the player layer or without an
        /// AvatarBase are ignored.
        /// </summary>
        private void OnButtonPushed(bool status, GameObject obj) {
            if (Helper.IsOnLayer(obj, LayerEnum.Player)) {
                var avatarBase = obj.GetComponent<AvatarBase>();
                if (avatarBase == null) {
                    return;
                }
                if (status) {
                    Helper.AddNewOnly(playersOnButton, avatarBase.Player);
                } else {
                    playersOnButton.Remove(avatarBase.Player);
                }
            }
        }
    }
}
