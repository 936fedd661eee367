/*
 * Pools effect copies per prefab, keyed by the prefab's instance ID, under one EffectPool object
 * created by Init. GetFreeInstance reuses an inactive copy or instantiates a new child. It then
 * activates the copy and starts a coroutine that deactivates it after its projector lifetime plus
 * 2 seconds. SpawnProjectorNoSpam and SpawnBloodOnWall add checks before a spawn, and LoadPrefab
 * caches Resources lookups by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class EffectPool : MonoBehaviour {
        public static EffectPool Instance { get; private set; }

        /// <summary>
        /// Per-prefab lists of every copy made; copies are only deactivated and reused, never
        /// removed here.
        /// </summary>
        private Dictionary<int, List<EffectInstance>> effectInstancesList;

        private Dictionary<string, GameObject> loadedPrefabs;

        private UnityEngine.Object[] bloodOnWallPrefabs;

        public static void Init() {
            var obj = new GameObject("EffectPool");
            Instance = obj.AddComponent<EffectPool>();
        }

        private void Awake() {
            this.effectInstancesList = new Dictionary<int, List<EffectInstance>>();
            this.bloodOnWallPrefabs = Resources.LoadAll("Effects/projectors/blood_on_wall", typeof(GameObject));
            this.loadedPrefabs = new Dictionary<string, GameObject>();
        }

        /// <summary>
        /// Deactivates every pooled copy at once, which makes all of them free for reuse.
        /// </summary>
        public void DisableAll() {
            foreach (var effect in this.effectInstancesList) {
                foreach (var inst in effect.Value) {
                    inst.instance.SetActive(false);
                }
            }
        }

        private void Update() {
        }

        public void SpawnBloodOnWall(Vector2 position) {
            // Blood splats are ignored during the first 3 seconds after a level loads.
            if (Time.timeSinceLevelLoad < 3) {
                return;
            }
            GameObject obj = Helper.GetRandomValue(bloodOnWallPrefabs) as GameObject;

            // Placed at depth 6; SpawnProjectorNoSpam adds a random rotation around Z.
            Instance.SpawnProjectorNoSpam(obj, new Vector3(position.x, position.y, 6));
        }

        public void SpawnProjectorNoSpam(GameObject prefab, Vector3 position) {
            var id = prefab.GetInstanceID();

            // Skips the spawn when an active copy of the same prefab lies within 0.5 units and was
            // spawned less than 0.5 s ago; two hits 0.3 units apart in the same frame give one
            // splat.
            if (this.effectInstancesList.ContainsKey(id) && this.effectInstancesList[id].Any(o => {
                return o.instance.activeSelf && Vector3.Distance(o.instance.transform.position, position) < 0.5f && Time.time - o.time < 0.5f;
            })) {
                return;
            }

            var instance = this.GetFreeInstance(prefab);
            instance.transform.position = position;
            instance.transform.rotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.value * 360));
        }

        public GameObject GetFreeInstance(GameObject prefab) {
            var id = prefab.GetInstanceID();
            if (!this.effectInstancesList.ContainsKey(id)) {
                this.effectInstancesList[id] = new List<EffectInstance>();
            }
            // An inactive copy counts as free; the active flag is the only record of use.
            var freeInstance = this.effectInstancesList[id].FirstOrDefault(o => !o.instance.activeSelf);
            if (freeInstance == null) {
                freeInstance = new EffectInstance(UnityEngine.Object.Instantiate(prefab), Time.time);
                freeInstance.instance.transform.SetParentClear(transform);
                this.effectInstancesList[id].Add(freeInstance);
            }
            // The spawn time for the spam check and for AutoDisable, renewed on each reuse.
            freeInstance.time = Time.time;
            freeInstance.instance.SetActive(true);
            // Lifetime defaults to 3 s. With projectors, the longest lifetime among them is used,
            // and AutoDisable then adds 2 s.
            float length = 3;
            var projectors = freeInstance.instance.GetComponentsInChildren<ProjectorBehaviour>();
            if (projectors.Count() > 0) {
                length = projectors.Max(o => o.lifetime);
            }
            // Each call starts its own coroutine; one left from a previous use of the copy finds
            // a newer spawn time and leaves it on.
            StartCoroutine(AutoDisable(freeInstance, length));
            return freeInstance.instance;
        }

        private IEnumerator AutoDisable(EffectInstance inst, float duration) {
            float spawnTime = inst.time;
            yield return new WaitForSeconds(duration + 2);
            if (inst.time == spawnTime) {
                inst.instance.SetActive(false);
            }
        }

        public GameObject LoadPrefab(string prefabName) {
            // The result is cached even when Resources.Load finds nothing, so a missing name is
            // looked up once and returns null afterwards.
            if (!this.loadedPrefabs.ContainsKey(prefabName)) {
                var prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
                this.loadedPrefabs[prefabName] = prefab;
            }
            return this.loadedPrefabs[prefabName];
        }

        /// <summary>
        /// A pooled copy paired with its latest spawn time.
        /// </summary>
        private class EffectInstance {
            public GameObject instance;
            public float time;

            public EffectInstance(GameObject inst, float t) {
                instance = inst;
                time = t;
            }
        }
    }
}
