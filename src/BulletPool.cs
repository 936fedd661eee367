/*
 * Keeps reusable Charge objects grouped by an integer bullet id on a single pool GameObject, which
 * Init creates and exposes as Instance. GetFreeBullet hands back a charge whose Visible is false,
 * or loads and instantiates the prefab at Resources path Bullets/{id}/prefab, parents it under the
 * pool and adds component T to it. A new charge is recorded before it is returned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class BulletPool : MonoBehaviour
    {
        public static BulletPool Instance
        {
            get;
            private set;
        }

        public static void Init()
        {
            GameObject go = new GameObject("BulletPool");
            Instance = go.AddComponent<BulletPool>();
        }

        private Dictionary<int, List<Charge>> pool;

        private void Awake()
        {
            pool = new Dictionary<int, List<Charge>>();
        }

        public T GetFreeBullet<T>(int bulletId)
            where T : Charge
        {
            if (pool.ContainsKey(bulletId) == false)
            {
                pool.Add(bulletId, new List<Charge>());
            }
            List<Charge> bullets = pool[bulletId];
            // Deferred query; it is evaluated again by Count() and First(), so both see the same
            // current list.
            var free = from b in bullets where b.Visible == false select b;
            if (free.Count() == 0)
            {
                GameObject bulletObject = Instantiate(Resources.Load(string.Format("Bullets/{0}/prefab", bulletId)) as GameObject);
                bulletObject.transform.parent = transform;
                T charge = bulletObject.AddComponent<T>();
                bullets.Add(charge);
                return charge;
            }
            // The reused entry is cast with as, which yields null if it was created as a different
            // Charge type under the same id.
            return free.First() as T;
        }

    }
}
