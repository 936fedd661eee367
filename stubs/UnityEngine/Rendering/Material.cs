// Stand-in for UnityEngine.Material and Shader: a shader by name and named shader properties kept as values.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Color GetColor(string name)
        {
            Color c;
            return colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name yields a shader here, made on first request and cached after that; Unity's
        /// Shader.Find returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!known.TryGetValue(name, out s))
                known[name] = s = new Shader { name = name };
            return s;
        }
    }
}
