// Stand-in for the Unity engine (textures and sprites): Texture2D holds a real pixel buffer; a Sprite keeps its rect and pixels per unit; a placeholder sprite is blank (100 x 100 px); RenderTexture is the type the code names.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0 }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        private int w;
        private int h;

        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            pixels = new Color[width * height];
        }

        // Reads clamp to the edge as a Clamp-wrapped texture does; writes outside are ignored.
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0)
                return default(Color);
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = System.Math.Clamp(x, 0, width - 1);
                y = System.Math.Clamp(y, 0, height - 1);
            }
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        private Rect area;
        private float ppu = 100f;

        // A blank placeholder: 100 x 100 px at 100 px per unit.
        internal Sprite()
        {
            area = new Rect(0f, 0f, 100f, 100f);
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, Vector4 border)
        {
            area = rect;
            ppu = pixelsPerUnit;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
        {
            if (texture == null)
                return null;
            return new Sprite(texture, rect, pivot, pixelsPerUnit, border);
        }
        public Rect rect => area;
        public float pixelsPerUnit => ppu;
    }
}
