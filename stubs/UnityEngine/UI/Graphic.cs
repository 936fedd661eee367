// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Text, Image): they keep their state only, nothing is drawn.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material mat;

        public Color color = Color.white;

        static Material defaultGraphicMaterial
        {
            get { return defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        public virtual Material material
        {
            // ?? ignores Material's overloaded ==, so only a null reference falls back; Unity's
            // Graphic tests != null, so a destroyed material also gives the default.
            get { return mat ?? defaultGraphicMaterial; }
            set { mat = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string content = "";

        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public Sprite sprite;
        public bool preserveAspect;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }
}
