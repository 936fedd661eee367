/*
 * Shows jetpack exhaust scaled by a power value. Awake sets every child particle system emitting
 * at size zero and hides the object. SetPower above 0.1 sets each system's start size to the power
 * and shows the object. A power of 0.1 or less marks it inactive so the next Update hides it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace DalriVex.FlatArmy {
    public class Jetpack : MonoBehaviour {
        private Rigidbody forceTarget;
        private List<ParticleSystem> particles;
        private bool isActive;

        private void Awake() {
            particles = GetComponentsInChildren<ParticleSystem>().ToList();

            foreach (var p in particles) {
                p.startSize = 0;
                var em = p.emission;
                em.enabled = true;
            }

            gameObject.SetActive(false);
        }

        private void Update() {
            // Update runs only while the object is active, so this is where a low SetPower call
            // takes effect.
            if (!isActive && gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }

        public void SetPower(float power) {
            isActive = power > 0.1f;
            if (isActive) {
                foreach (var p in particles) {
                    p.startSize = power;
                }
                if (!gameObject.activeSelf) {
                    gameObject.SetActive(true);
                }
            }

        }
    }
}
