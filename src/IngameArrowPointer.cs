/*
 * Draws an edge indicator for Target when it is off screen. Each frame it projects the target and
 * the local Soul, both one unit up, to screen space. It places the indicator along the line from
 * the player toward the target, at most 30% of the screen height away, sizes it to 10% of the
 * screen height and turns it. The renderer is hidden whenever the target point lies on screen.
 */
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class IngameArrowPointer : MonoBehaviour {
        public Transform Target { get; set; }

        private Renderer rend;

        /// <summary>
        /// Writing through material gives this renderer its own material copy, so colours stay per
        /// arrow; Awake assigns a random one.
        /// </summary>
        public Color Color { set { this.rend.material.color = value; } }

        private void Awake() {
            rend = GetComponent<Renderer>();

            Color = UnityEngine.Random.ColorHSV();
        }

        private void Update() {
            // Nothing happens until a local Soul exists; Target must be set by then.
            if (Soul.Instance == null) {
                return;
            }

            var targetPos = (Vector2)Camera.main.WorldToScreenPoint(Target.position + Vector3.up);
            var meScreen = (Vector2)Camera.main.WorldToScreenPoint(Soul.Instance.transform.position + Vector3.up);
            // On a 1000-pixel-high screen, a target 800 pixels away puts the indicator 300 pixels
            // from the player.
            var meToTarget = Vector2.ClampMagnitude(targetPos - meScreen, Screen.height * 0.3f);
            var indicatorPos = meScreen + meToTarget;
            var screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
            var targetVisible = screenRect.Contains(targetPos);
            if (!targetVisible) {
                var size = Screen.height * 0.1f;
                var indicatorRect = new Rect(indicatorPos.x, indicatorPos.y, size, size);
                Helper.ScreenToWorld(transform, indicatorRect, -0.99f);
                // The up axis is set opposite the screen direction toward the target.
                transform.up = -meToTarget.normalized;
            }
            // Enabled is changed only when it differs from the wanted value.
            if (rend.enabled == targetVisible) {
                rend.enabled = !targetVisible;
            }
        }
    }
}
