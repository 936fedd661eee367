/*
 * Holds references to a ragdoll's bones, head parts and gun holder, and builds combined bone and
 * rigidbody lists from the serialized bones, bones collected from attached guns, and the beef
 * bucket. Start subscribes to every breakable body part so that the first broken joint spawns a
 * blood effect and later breaks add nothing. UpdateGuns should run when a gun is attached so that
 * its rigidbodies join the combined lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class RagdollPrefabInfo : MonoBehaviour
    {

        [SerializeField] private List<BoneInfo> gunsBones = new List<BoneInfo>();
        [SerializeField] protected List<BoneInfo> bones;
        [SerializeField] protected Transform headBone;
        [SerializeField] protected Transform headBoom;
        [SerializeField] protected Transform bodyBone;
        [SerializeField] protected Transform rootBone;
        [SerializeField] protected Transform gunHolder;
        [SerializeField] protected Renderer headRenderer;
        [SerializeField] private List<BodyRagdoll> boneBreak;
        [SerializeField] protected List<BoneInfo> beefBucket;
        [SerializeField] protected Transform beefParent;
        /// <summary>
        /// Set by the first joint break and never cleared here, so blood spawns at most once for
        /// each instance.
        /// </summary>
        private bool isBleeding;
        public List<BoneInfo> BeefBucket
        {
            get { return beefBucket; }
        }

        public Transform BeefParent
        {
            get { return beefParent; }
        }

        public Transform HeadBone
        {
            get { return headBone; }
        }
        public Transform BodyBone
        {
            get { return bodyBone; }
        }
        public Transform RootBone
        {
            get { return rootBone; }
        }

        public Transform GunHolder
        {
            get { return gunHolder; }
        }

        List<Rigidbody> rigidBones = new List<Rigidbody>();

        void Start()
        {
            foreach(BodyRagdoll br in boneBreak)
            {
                br.OnJointBreakEvent += OnJointBreakEvent;
            }
        }

        void OnJointBreakEvent(Vector3 pos)
        {
            if(!isBleeding)
            {
                isBleeding = true;
                EffectPool.Instance.SpawnBloodOnWall(pos);
            }
        }

        public void UpdateGuns(Transform newGun)
        {
            // Drops entries whose transform is null, and Unity's null check also matches destroyed
            // objects, so parts of removed guns fall out before the new gun's parts are appended.
            gunsBones = gunsBones.Where(o => o.Transform != null).ToList();
            Rigidbody[] allRigids = newGun.GetComponentsInChildren<Rigidbody>();
            foreach(Rigidbody r in allRigids)
            {
                BoneInfo bInfo = new BoneInfo();
                bInfo.Transform = r.transform;
                bInfo.Name = r.transform.name;
                bInfo.Rigidbody = r;
                // Joint and Collider stay null when the rigidbody's object lacks them.
                bInfo.Joint = r.GetComponent<Joint>();
                bInfo.Collider = r.GetComponent<Collider>();
                gunsBones.Add(bInfo);
            }
        }

        public void BlowHead()
        {
            headRenderer.enabled = false;
            headBone.gameObject.SetActive(false);
            headBoom.gameObject.SetActive(true);
        }

        public List<BoneInfo> GetAllBones()
        {
            // Capacity is the sum of the three counts, so adding never grows the list; the order
            // is body bones, then gun bones, then beef.
            List<BoneInfo> allBones = new List<BoneInfo>(bones.Count + gunsBones.Count + beefBucket.Count);
            allBones.AddRange(bones);
            allBones.AddRange(gunsBones);
            allBones.AddRange(beefBucket);
            return allBones;
        }

        public List<Rigidbody> GetAllRigidbodies()
        {
            List<Rigidbody> allRigidbodies = new List<Rigidbody>(rigidBones.Count + gunsBones.Count + beefBucket.Count);
            // The first block comes from rigidBones, not from the Rigidbody fields of the bones
            // list.
            allRigidbodies.AddRange(rigidBones);
            allRigidbodies.AddRange(gunsBones.Select(o => o.Rigidbody));
            allRigidbodies.AddRange(beefBucket.Select(o => o.Rigidbody));
            return allRigidbodies;
        }

        public void SetActive(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
