// The map component on a level prefab (Levels/_prefabs/<map>): the current level, its waypoints, respawn points and camera bounds.
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class Level : BaseBindableBehaviour
    {
        public static Level Instance { get; private set; }

        public Vector2[] respawnPoints = new Vector2[0];
        // A zero size means the camera has no bounds.
        public Rect CameraLimit;

        public Map LevelMapInfo { get; private set; }

        public virtual void Awake()
        {
            Instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Instance == this)
                Instance = null;
        }

        public virtual void InitMap(Map map)
        {
            LevelMapInfo = map;
            respawnPoints = map.WayPoints.Where(wp => wp.IsRespawnPoint).Select(wp => wp.Position).ToArray();
        }

        public virtual void Service()
        {
        }

        // A scripted event of the level, sent by the master to everyone; plain levels have none.
        public virtual void SpecialEvent(int id)
        {
        }

        public virtual void OnRoomEnd()
        {
        }

        public virtual void OnDrawGizmos()
        {
            if (LevelMapInfo == null)
                return;
            Gizmos.color = Color.green;
            foreach (Node node in LevelMapInfo.WayPoints)
            {
                Gizmos.DrawWireSphere(node.Position, node.IsRespawnPoint ? 0.4f : 0.2f);
                foreach (Node edge in node.Edges)
                    Gizmos.DrawLine(node.Position, edge.Position);
            }
        }
    }
}
