/*
 * Holds the latest direction and pressed state for each stick type and reports the end of a stick
 * gesture. A single statically created instance fills both dictionaries with every StickerType
 * value, so lookups by any value succeed. SetStick updates both and raises OnEndAction when a
 * stick is released with a long enough direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy {
    public class InGameInputControl {
        private static InGameInputControl instance = new InGameInputControl();

        public static InGameInputControl Instance {
            get { return InGameInputControl.instance; }
        }

        public event System.Action<StickerType, Vector2> OnEndAction;

        public Dictionary<StickerType, Vector2> Vectors { get; set; }
        public Dictionary<StickerType, bool> States { get; set; }

        public InGameInputControl() {
            Vectors = new Dictionary<StickerType, Vector2>();
            States = new Dictionary<StickerType, bool>();

            foreach (var e in Helper.GetEnumValues<StickerType>()) {
                Vectors[e] = Vector2.zero;
                States[e] = false;
            }
        }

        public void SetStick(StickerType stick, Vector2 dir, bool state) {
            // Only a change from pressed to released, with the release direction longer than 0.5,
            // raises the event with the direction normalized; (0.3, 0.4) has length exactly 0.5
            // and raises nothing.
            if (States[stick] && !state) {
                if (dir.magnitude > 0.5f) {
                    if (OnEndAction != null) {
                        OnEndAction(stick, dir.normalized);
                    }
                }
            }
            // Stored after the check so the previous state decides whether this is a release.
            Vectors[stick] = dir;
            States[stick] = state;
        }
    }


}
