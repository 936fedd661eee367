/*
 * Draws two markers that show a spread cone around a direction. Each frame it smooths Direction
 * toward its normalized value and clamps Angle to 0 to 90 degrees. When the angle or Distance is
 * zero, it hides all listed renderers. Otherwise it places both markers Distance along the
 * smoothed direction, faces them back toward the centre and rotates them about this object by plus
 * and minus Angle around Z.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class ScatterAngleControl : MonoBehaviour {
        [SerializeField]
        private Transform itemUp;
        [SerializeField]
        private Transform itemDown;
        [SerializeField]
        private List<Renderer> render;

        public Vector2 Direction { get; set; }

        public float Angle { get; set; }

        public float Distance { get; set; }

        private void Awake() {
        }

        private Vector2 lerpedDirection;

        private void Update() {
            // The lerp factor deltaTime times 50 closes most of the gap each frame, about 0.83 at
            // 60 fps, and the result is renormalized.
            lerpedDirection = Vector3.Lerp(lerpedDirection, Direction.normalized, Time.deltaTime * 50).normalized;
            var dir = lerpedDirection;
            var target = new Vector3(dir.x, dir.y);
            // The clamped value is written back to the property.
            Angle = Mathf.Clamp(Angle, 0, 90);
            if (Angle == 0 || Distance == 0) {
                this.render.ForEach(r => {
                    if (r.enabled)
                        r.enabled = false;
                });
                return;
            } else {
                this.render.ForEach(r => {
                    if (!r.enabled)
                        r.enabled = true;
                });
            }

            itemUp.localPosition = target * Distance;
            itemUp.right = -target;
            itemUp.RotateAround(transform.position, Vector3.forward, Angle);

            itemDown.localPosition = target * Distance;
            itemDown.right = -target;
            itemDown.RotateAround(transform.position, Vector3.forward, -Angle);
        }
    }
}
