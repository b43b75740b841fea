// Stand-in for the Unity engine (textures and sprites): Texture2D holds a real pixel buffer; RenderTexture and Sprite keep their sizes and settings; a placeholder sprite is blank.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9, RFloat = 14, RHalf = 15, R8 = 16 }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        private int w;
        private int h;

        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(w > 0 ? 1f / w : 0f, h > 0 ? 1f / h : 0f);
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        internal Texture2D() : this(4, 4) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)System.Math.Floor(System.Math.Log(System.Math.Max(1, System.Math.Max(width, height)), 2)) : 1;
            pixels = new Color[width * height];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        private static Texture2D white, black;
        public static Texture2D whiteTexture { get { if (white == null) { white = new Texture2D(4, 4); white.Fill(Color.white); white.name = "UnityWhite"; } return white; } }
        public static Texture2D blackTexture { get { if (black == null) { black = new Texture2D(4, 4); black.Fill(new Color(0f, 0f, 0f, 1f)); black.name = "UnityBlack"; } return black; } }

        private void Fill(Color c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }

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

        public Color GetPixelBilinear(float u, float v)
        {
            return GetPixel((int)System.Math.Floor(u * width), (int)System.Math.Floor(v * height));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = pixels[(y + j) * width + x + i];
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
                throw new UnityException("Texture2D.SetPixels: size of data to be filled was larger than the size of data in the texture");
            pixels = (Color[])colors.Clone();
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
                result[i] = pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length)
                throw new UnityException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data in the texture");
            for (int i = 0; i < colors.Length; i++)
                pixels[i] = colors[i];
        }

        public bool Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[newWidth * newHeight];
            return true;
        }

        // Copies from the screen; nothing is drawn here, so the copied area reads as clear pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, default(Color));
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        private bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() { return created; }
        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }

    public class Sprite : Object
    {
        private Texture2D tex;
        private Rect area;
        private Vector2 pivotPixels;
        private float ppu = 100f;
        private Vector4 spriteBorder;

        // A blank placeholder: a 100 x 100 px clear texture at 100 px per unit, pivot at the centre.
        internal Sprite()
        {
            tex = new Texture2D(100, 100);
            area = new Rect(0f, 0f, 100f, 100f);
            pivotPixels = new Vector2(50f, 50f);
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, Vector4 border)
        {
            tex = texture;
            area = rect;
            pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            ppu = pixelsPerUnit;
            spriteBorder = border;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
        {
            if (texture == null)
                return null;
            Sprite sprite = new Sprite(texture, rect, pivot, pixelsPerUnit, border);
            return sprite;
        }

        public Texture2D texture => tex;
        public Rect rect => area;
        public Rect textureRect => area;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot => pivotPixels;
        public float pixelsPerUnit => ppu;
        public Vector4 border => spriteBorder;
        public bool packed => false;

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(area.width / ppu, area.height / ppu, 0f);
                Vector3 center = new Vector3((area.width * 0.5f - pivotPixels.x) / ppu, (area.height * 0.5f - pivotPixels.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
