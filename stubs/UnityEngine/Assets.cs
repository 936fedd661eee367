// Stand-in for the engine's asset types TextAsset, Texture, Texture2D, Sprite, Font (partial: other stand-in files may add members).
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        internal byte[] data = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); }
        }
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal Texture2D() : this(1, 1)
        {
        }
    }

    public partial class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// The texture and pivot are ignored and only rect is kept, while Unity's sprite keeps
        /// both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { rect = rect };
        }
    }

    public partial class Font : Object
    {
    }
}
