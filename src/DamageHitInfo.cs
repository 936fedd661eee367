// Where and how a hit struck a player: point relative to its body, the projectile's velocity and the flesh effect to show.
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class DamageHitInfo
    {
        public Vector3 LocalPoint;
        public Vector3 Velocity;
        public GameObject PlayerEffectPrefab;
    }
}
