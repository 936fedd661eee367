// Stand-in for Canvas, CanvasGroup, CanvasScaler, GraphicRaycaster, layout components, Outline (settings kept, no layout or drawing) and RectTransformUtility.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public float scaleFactor = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        // The rectangle in screen pixels: the rect placed at the transform's world position and
        // scale (overlay canvas, so the camera is not used).
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
                return false;
            Rect r = rect.rect;
            Vector3 p = rect.position;
            Vector3 s = rect.lossyScale;
            // The rect's rotation is not applied in this stub. Unity transforms the point into the
            // rect's rotated local space.
            float x = (screenPoint.x - p.x) / s.x;
            float y = (screenPoint.y - p.y) / s.y;
            return r.Contains(new Vector2(x, y));
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// This value is not passed on to the Canvas in this stub. Unity's scaler writes its factor
        /// into the canvas's scaleFactor.
        /// </summary>
        public float scaleFactor = 1f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
        public float flexibleHeight = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }
}
