// The shared prefabs, loaded from Resources/Prefabs.
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class ResourceHolder
    {
        private static ResourceHolder instance;

        public static ResourceHolder Instance
        {
            // Made on first read and kept in the static field for every later read.
            get { return instance ?? (instance = new ResourceHolder()); }
        }

        /// <summary>
        /// Every read calls Resources.Load again; each prefab must exist under Resources/Prefabs,
        /// and these first two must carry a RagdollPrefabInfo component.
        /// </summary>
        public RagdollPrefabInfo SkeletPrefab { get { return Load("skelet").GetComponent<RagdollPrefabInfo>(); } }
        public RagdollPrefabInfo RagdollPrefab { get { return Load("ragdoll").GetComponent<RagdollPrefabInfo>(); } }
        public GameObject SoulPrefab { get { return Load("soul"); } }
        public GameObject ShadowPrefab { get { return Load("shadow"); } }
        public GameObject MessageBoxPrefab { get { return Load("message_box"); } }

        private static GameObject Load(string name)
        {
            return Resources.Load<GameObject>("Prefabs/" + name);
        }
    }
}
