/*
 * Static helpers that spawn pooled hit effects and play sound clips. Effect methods fall back to
 * default prefabs from Resources, take a copy from EffectPool.Instance (so EffectPool.Init must
 * have run) and place it at depth 1. Every sound method ends in PlaySoundClipFullOptions, which
 * does nothing when sound effects are off or the target object is inactive. Otherwise it reuses or
 * adds an AudioSource on that object and plays the clip as a one-shot. UI sounds play from the
 * main camera with no 3D blend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class EffectManager {
        private static Dictionary<string, UnityEngine.Object[]> resources;
        private static Material invulnerableMaterial;

        #region ##### EFFECTS ##### 

        public static void SpawnFleshHit(Vector2 position, Vector2 normal, GameObject prefab = null) {
            // With blood disabled, the no-blood prefab replaces any prefab passed in; with blood
            // on, only a missing prefab is replaced by the meat default.
            if (Options.IsBloodEnabled) {
                if (prefab == null) {
                    prefab = Resources.Load("Effects/_default_hit/meat") as GameObject;
                }
            } else {
                prefab = Resources.Load("Effects/_default_hit/no_blood") as GameObject;
            }
            // LookRotation needs a non-zero direction, so a zero normal is treated as up.
            if (normal == Vector2.zero) {
                normal = Vector2.up;
            }
            var fleshHit = EffectPool.Instance.GetFreeInstance(prefab);
            fleshHit.transform.position = new Vector3(position.x, position.y, 1);
            fleshHit.transform.rotation = Quaternion.LookRotation(normal);
            // GetFreeInstance already activates the copy, so this call repeats that.
            fleshHit.SetActive(true);
        }

        public static void SpawnWallHit(Vector2 position, Vector3 normal, GameObject prefab = null) {
            if (prefab == null) {
                prefab = Resources.Load("Effects/_default_hit/level") as GameObject;
            }
            var worldHit = EffectPool.Instance.GetFreeInstance(prefab);
            worldHit.transform.position = new Vector3(position.x, position.y, 1);
            worldHit.transform.rotation = Quaternion.LookRotation(normal);
        }

        public static void SpawnRicochet(Vector3 position, GameObject prefab = null) {
            if (prefab == null) {
                prefab = Resources.Load("Effects/_default_hit/ricochet") as GameObject;
            }
            var ricochet = EffectPool.Instance.GetFreeInstance(prefab);
            ricochet.transform.position = position;
            ricochet.transform.rotation = Quaternion.identity;
        }

        #endregion

        #region ##### SOUNDS #####

        public static void PlayUISoundByName(string clipName, float volume, float pitch) {
            // This overload sets the pitch directly instead of choosing between 1 and a random
            // pitch.
            PlaySoundClipFullOptions(Camera.main.gameObject, Loader.GetSound(clipName), false, volume, pitch);
        }

        public static void PlayUISoundByName(string clipName, float volume = 1) {
            PlaySoundClip(Camera.main.gameObject, Loader.GetSound(clipName), false, volume);
        }

        public static void PlayUISoundClip(AudioClip clip, float volume = 1) {
            PlaySoundClip(Camera.main.gameObject, clip, false, volume);
        }

        public static void PlayWorldSoundByName(GameObject obj, string clipName, float volume = 1) {
            PlaySoundClip(obj, Loader.GetSound(clipName), true, volume);
        }

        public static void PlayWorldSoundClip(GameObject obj, AudioClip clip, float volume = 1, bool randomPitch = false) {
            PlaySoundClip(obj, clip, true, volume, randomPitch);
        }

        public static void PlaySoundClip(GameObject obj, AudioClip clip, bool is3D, float volume = 1, bool randomPitch = false) {
            // A random pitch is picked between 0.9 and 1.2; otherwise the pitch is 1.
            PlaySoundClipFullOptions(obj, clip, is3D, volume, randomPitch ? UnityEngine.Random.Range(0.9f, 1.2f) : 1);
        }

        private static void PlaySoundClipFullOptions(GameObject obj, AudioClip clip, bool is3D, float volume, float pitch) {
            if (!Options.SoundEffects || !obj.activeInHierarchy){
                return;
            }
                
            // A source added here gets linear rolloff from 5 to 20 units; an existing source keeps
            // its rolloff settings but has its blend, pitch and volume overwritten on every call.
            var audio = obj.GetComponent<AudioSource>();
            if (audio == null) {
                audio = obj.AddComponent<AudioSource>();
                audio.rolloffMode = AudioRolloffMode.Linear;
                audio.minDistance = 5;
                audio.maxDistance = 20;
            }
            // World sounds use a 0.95 spatial blend, almost fully 3D; UI sounds use 0.
            audio.spatialBlend = (is3D ? 0.95f : 0);
            audio.pitch = pitch;
            audio.volume = volume;
            audio.enabled = true;
            audio.PlayOneShot(clip);
        }
        #endregion
    }

}
