/*
 * Shows the room's remaining time and runs an end-of-round countdown. UpdateTime runs through the
 * TimersManager that Update services each frame. It reads room.TimeLeft and blanks the display
 * when there is no room, when the time exceeds the level length or when it is negative. Under 10
 * seconds it shows a big counter with tick sounds; otherwise it shows an mm:ss string that Update
 * rebuilds once per whole second. While under 10 seconds, Update also animates the second counter
 * label and trades global listener volume for a louder closing clip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy {
    public class GameTimer : BaseBindableBehaviour {
        /// <summary>
        /// Model key set false on Awake and true once the final countdown starts.
        /// </summary>
        public const string endgameCounterState = "endgame_counter_state";
        public Text counter;
        public Text counter2;
        public Text timer;
        public AudioClip tickSound;
        public AudioClip winSound;
        private AudioSource audioSource;
        private bool isCounterEnabled;
        private int currentCounterValue;
        private float counterChangeTime;
        private float effectDuration = 0.3f;
        private float secondsLeft;
        private int secondsInt;
        protected TimersManager manager;
        private string timeLeftString;

        private void Awake() {
            this.manager = new TimersManager(this);
            // Starts at 10 so the first whole second under 10 counts as a change and ticks.
            this.currentCounterValue = 10;
            this.audioSource = base.gameObject.AddComponent<AudioSource>();
            this.audioSource.rolloffMode = AudioRolloffMode.Custom;
            this.audioSource.minDistance = 1000;
            this.audioSource.maxDistance = 2000;
            this.audioSource.playOnAwake = false;
            this.audioSource.volume = 0;
            this.audioSource.clip = this.winSound;
            // ignoreListenerVolume keeps this source unaffected when Update lowers
            // AudioListener.volume; it starts silent with the win clip assigned.
            this.audioSource.ignoreListenerVolume = true;
            this.Model.Set(endgameCounterState, false);
            this.counter.text = string.Empty;
            this.counter2.text = string.Empty;
            this.timer.text = string.Empty;
        }

        private void Update() {
            this.manager.Service();

            if (this.secondsLeft > 0 && this.secondsLeft <= 10) {
                // t runs from 0 to 1 over the 0.3 s after each second change; the duplicate label
                // grows toward three times the main label's scale while its alpha fades along a
                // cubic ease.
                var t = Mathf.Clamp01((Time.time - this.counterChangeTime)/this.effectDuration);
                this.counter2.transform.localScale = Vector3.Lerp(this.counter.transform.localScale, Vector3.one*3, t);
                this.counter2.color = new Color(1, 1, 1, Easings.CubicEaseIn(1 - t));
                // At 5 s left newVolume is 0.5, so listener volume becomes 0.2 and this source's
                // volume 0.8.
                var newVolume = Mathf.Clamp01(this.secondsLeft/10);
                AudioListener.volume = Mathf.Clamp01(newVolume - 0.3f);
                newVolume = 1.2f - newVolume*0.8f;
                this.audioSource.volume = newVolume;
            }
            // Rebuilds the mm:ss string only when the whole-second value changes; 125.7 s gives
            // 02:05.
            if (this.secondsInt != (int)this.secondsLeft) {
                this.secondsInt = (int)this.secondsLeft;
                var time = TimeSpan.FromSeconds(secondsInt);
                this.timeLeftString = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
            }
        }

        /// <summary>
        /// Polled every 0.1 s; the shown value is room.TimeLeft.
        /// </summary>
        [TimersManager.Timer(0.1f, false)]
        public void UpdateTime() {
            var room = Main.Instance.PhotonClient.CurrentRoom;
            if (room == null) {
                this.timer.text = string.Empty;
                this.counter.text = string.Empty;
                this.counter2.text = string.Empty;
                this.secondsLeft = 0;
                AudioListener.volume = 1;
                return;
            }

            this.secondsLeft = room.TimeLeft;
            int secondsLeftIntFloor = Mathf.FloorToInt(this.secondsLeft);

            // Values above the configured level length blank the display and count as zero.
            if (this.secondsLeft > Options.LevelDuration) {
                timer.text = string.Empty;
                counter.text = string.Empty;
                counter2.text = string.Empty;
                this.secondsLeft = 0;
            } else if (this.secondsLeft < 0) {
                counter.text = string.Empty;
                counter2.text = string.Empty;
                timer.text = string.Empty;
                AudioListener.volume = 1;
            } else if (this.secondsLeft < 10) {
                // The first pass under 10 s starts the closing clip if music is on, flags the
                // model and hides the mm:ss timer; this happens once, as the flag is only ever
                // set.
                if (!this.isCounterEnabled) {
                    this.isCounterEnabled = true;
                    if (Options.SoundMusic) {
                        this.audioSource.Play();
                    }

                    this.Model.Set(endgameCounterState, true);
                    timer.text = string.Empty;
                }
                // Each new whole second plays a tick, restarts the scale and fade animation and
                // resets the duplicate label to the main label's scale.
                if (this.currentCounterValue != secondsLeftIntFloor) {
                    this.currentCounterValue = secondsLeftIntFloor;
                    if (Options.SoundEffects) {
                        this.audioSource.PlayOneShot(this.tickSound);
                    }
                    this.counterChangeTime = Time.time;
                    this.counter2.transform.localScale = this.counter.transform.localScale;
                }
                counter.text = secondsLeftIntFloor.ToString();
                counter2.text = secondsLeftIntFloor.ToString();
            } else {
                this.timer.text = this.timeLeftString;
            }
        }
    }
}
