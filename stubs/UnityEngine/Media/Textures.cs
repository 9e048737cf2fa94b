// Stand-in for the Unity engine (UnityEngine): textures, render targets and sprites. There is no GPU: a Texture2D and
// a RenderTexture each hold their own RGBA pixel buffer in memory (row 0 at the bottom, as in Unity); nothing renders
// into a RenderTexture and the screen reads back as blank (transparent black). PNG/JPG go through StbImageSharp and
// StbImageWriteSharp.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }

    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }

        internal static Color32 ToColor32(Color c) =>
            new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        internal static Color ToColor(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        private static byte ToByte(float v) => (byte)System.Math.Round(System.Math.Clamp(v, 0f, 1f) * 255f);
    }

    public class Texture2D : Texture
    {
        private int _width, _height;
        private Color32[] _pixels;

        public override int width => _width;
        public override int height => _height;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Init(width, height, textureFormat);
        }

        private void Init(int w, int h, TextureFormat f)
        {
            _width = System.Math.Max(0, w);
            _height = System.Math.Max(0, h);
            format = f;
            _pixels = new Color32[_width * _height];
            if (!HasAlpha)
                for (int i = 0; i < _pixels.Length; i++) _pixels[i].a = 255;
        }

        private bool HasAlpha => format != TextureFormat.RGB24;

        private Color32 Store(Color32 c)
        {
            if (!HasAlpha) c.a = 255;
            return c;
        }

        // Coordinates outside the texture repeat (Unity's default wrap mode).
        private int Index(int x, int y) => Wrap(y, _height) * _width + Wrap(x, _width);

        private static int Wrap(int v, int size) => ((v % size) + size) % size;

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length)
                throw new System.ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            for (int i = 0; i < colors.Length; i++) _pixels[i] = Store(colors[i]);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (_pixels.Length == 0) return;
            _pixels[Index(x, y)] = Store(ToColor32(color));
        }

        /// <summary>Bilinear sample at normalized coordinates, pixel centres at (i + 0.5) / size.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            if (_pixels.Length == 0) return new Color(0, 0, 0, 0);
            float x = u * _width - 0.5f, y = v * _height - 0.5f;
            int x0 = (int)System.Math.Floor(x), y0 = (int)System.Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = ToColor(_pixels[Index(x0, y0)]), b = ToColor(_pixels[Index(x0 + 1, y0)]);
            Color c = ToColor(_pixels[Index(x0, y0 + 1)]), d = ToColor(_pixels[Index(x0 + 1, y0 + 1)]);
            return Mix(Mix(a, b, fx), Mix(c, d, fx), fy);
        }

        private static Color Mix(Color p, Color q, float t) =>
            new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);

        /// <summary>
        /// The pixel buffer is the only copy of the texture (no GPU copy to upload to), so there is nothing to send.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>
        /// Copies the rectangle `source` of the active render target (RenderTexture.active; the screen when null,
        /// which is blank) into this texture at (destX, destY).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var target = RenderTexture.active;
            int sx0 = (int)source.x, sy0 = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            for (int i = 0; i < w; i++)
            {
                int dx = destX + i, dy = destY + j, sx = sx0 + i, sy = sy0 + j;
                if (dx < 0 || dy < 0 || dx >= _width || dy >= _height) continue;
                var c = target != null && sx >= 0 && sy >= 0 && sx < target.width && sy < target.height
                    ? target.pixels[sy * target.width + sx]
                    : default(Color32);
                _pixels[dy * _width + dx] = Store(c);
            }
        }

        /// <summary>The pixels as the format lays them out: RGB24 3 bytes, RGBA32 4 bytes per pixel, bottom row first.</summary>
        public byte[] GetRawTextureData() => Bytes(false);

        private byte[] Bytes(bool topRowFirst)
        {
            int n = HasAlpha ? 4 : 3;
            var bytes = new byte[_pixels.Length * n];
            for (int y = 0; y < _height; y++)
            {
                int row = topRowFirst ? _height - 1 - y : y;
                for (int x = 0; x < _width; x++)
                {
                    var c = _pixels[row * _width + x];
                    int o = (y * _width + x) * n;
                    bytes[o] = c.r;
                    bytes[o + 1] = c.g;
                    bytes[o + 2] = c.b;
                    if (n == 4) bytes[o + 3] = c.a;
                }
            }
            return bytes;
        }

        private StbImageWriteSharp.ColorComponents Components =>
            HasAlpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;

        public byte[] EncodeToPNG()
        {
            var stream = new MemoryStream();
            new ImageWriter().WritePng(Bytes(true), _width, _height, Components, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            var stream = new MemoryStream();
            new ImageWriter().WriteJpg(Bytes(true), _width, _height, Components, stream, quality);
            return stream.ToArray();
        }

        /// <summary>Decodes PNG/JPG data into this texture, taking the image's size; false when it is not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            bool alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha ||
                         image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            Init(image.Width, image.Height, alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24);
            for (int y = 0; y < _height; y++)
            for (int x = 0; x < _width; x++)
            {
                int o = ((_height - 1 - y) * _width + x) * 4;
                _pixels[y * _width + x] = Store(new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]));
            }
            return true;
        }
    }

    /// <summary>A render target; nothing draws into it here, so it keeps the pixels it was created with (blank).</summary>
    public class RenderTexture : Texture
    {
        private readonly int _width, _height;
        internal readonly Color32[] pixels;

        public static RenderTexture active { get; set; }

        public override int width => _width;
        public override int height => _height;

        public RenderTexture(int width, int height, int depth)
        {
            _width = width;
            _height = height;
            pixels = new Color32[width * height];
        }
    }

    public static class Graphics
    {
        /// <summary>Draws the texture over the whole render target, scaled to the nearest pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            var src = ((Texture2D)source).GetPixels32();
            for (int y = 0; y < dest.height; y++)
            for (int x = 0; x < dest.width; x++)
                dest.pixels[y * dest.width + x] = src[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public enum SpriteAlignment
    {
        Center = 0,
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        LeftCenter = 4,
        RightCenter = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        Custom = 9,
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }
}
