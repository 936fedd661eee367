/*
 * Turns keyboard and mouse input into InGameInputControl stick calls each frame. Init creates a
 * GameObject carrying this component, and Start sets the enabled data flags of the four on-screen
 * sticker types to false. Aiming uses the screen vector from a point 0.9 units above the Soul to
 * the cursor. The right mouse button throws a grenade, C holds melee, the left button shoots, and
 * the Horizontal and Vertical axes move.
 */
using UnityEngine;
using DalriVex.FSM;
using System;

namespace DalriVex.FlatArmy
{
    public class MouseInput : BaseBindableBehaviour
    {
        bool isMoving;
        bool isShooting;
        bool canMove = true;
        bool canShoot = true;

        public static void Init()
        {
            var go = new GameObject("MouseInput");
            go.AddComponent<MouseInput>();
        }

        void Start()
        {
            Model.Set(StickerButtonControl.GetEnabledDataname(StickerType.Shooting), false);
            Model.Set(StickerButtonControl.GetEnabledDataname(StickerType.Moving), false);
            Model.Set(StickerButtonControl.GetEnabledDataname(StickerType.Grenade), false);
            Model.Set(StickerButtonControl.GetEnabledDataname(StickerType.Melee), false);
        }

        void Update()
        {
            var movingVector = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));

            //Кидание гранты
            var shotDirection = (Vector2)((Input.mousePosition) - Camera.main.WorldToScreenPoint(Soul.Instance.transform.position + Vector3.up * 0.9f));
            shotDirection.Normalize();
            if (Input.GetMouseButton(1))
            {
                // A press followed by a release in the same frame, sent again on every frame the
                // right button is held.
                InGameInputControl.Instance.SetStick(StickerType.Grenade, shotDirection, true);
                InGameInputControl.Instance.SetStick(StickerType.Grenade, shotDirection, false);
            }

            //Удар 
            InGameInputControl.Instance.SetStick(StickerType.Melee, shotDirection, Input.GetKey(KeyCode.C));

            //Стрельба 
            if (!Input.GetMouseButton(0))
            {
                // A zero vector means not shooting, since isShooting is derived from it below.
                shotDirection = Vector2.zero;
            }

            if (canMove)
            {
                isMoving = !movingVector.IsZero();
                InGameInputControl.Instance.SetStick(StickerType.Moving, movingVector, isMoving);
            }

            if (canShoot)
            {
                isShooting = !shotDirection.IsZero();
                InGameInputControl.Instance.SetStick(StickerType.Shooting, shotDirection.normalized, isShooting);
            }
        }
    }
}
