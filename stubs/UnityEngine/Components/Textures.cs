// Stand-in for Unity's Texture, Texture2D, RenderTexture and Sprite: sizes, pixels and image bytes are kept; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7
    }

    /// <summary>A texture; a blank one (no image file) is 0 x 0.</summary>
    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;

        public Texture()
        {
        }

        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        private byte[] imageBytes;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                Pixels[y * width + x] = color;
            }
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge, whereas Unity clamps or
            // repeats them according to wrapMode.
            return width > 0 && height > 0 ? Pixels[Math.Min(height - 1, Math.Max(0, y)) * width + Math.Min(width - 1, Math.Max(0, x))] : default(Color);
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));
        }

        public Color[] GetPixels()
        {
            return (Color[])Pixels.Clone();
        }

        /// <summary>Uploads to the GPU in Unity: nothing to do here.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>Takes the size from a PNG or JPEG header and keeps the bytes; false if the bytes are neither.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (!TryReadSize(data, out int w, out int h))
            {
                return false;
            }
            imageBytes = (byte[])data.Clone();
            width = w;
            height = h;
            // The image is not decoded: the pixel array is rebuilt blank at the new size, so
            // GetPixel gives default colors, whereas Unity fills the texture from the image.
            pixels = null;
            return true;
        }

        internal override Object InstantiateCopy()
        {
            var copy = (Texture2D)base.InstantiateCopy();
            copy.pixels = (Color[])pixels?.Clone();
            return copy;
        }

        private Color[] Pixels
        {
            get
            {
                if (pixels == null || pixels.Length != width * height)
                {
                    pixels = new Color[Math.Max(0, width * height)];
                }
                return pixels;
            }
        }

        private static bool TryReadSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                w = BigEndian(data, 16, 4);
                h = BigEndian(data, 20, 4);
                return true;
            }
            if (data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            // JPEG: walk the segments up to a start-of-frame marker, which holds height then width.
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF)
                {
                    return false;
                }
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = BigEndian(data, i + 5, 2);
                    w = BigEndian(data, i + 7, 2);
                    return true;
                }
                i += 2 + BigEndian(data, i + 2, 2);
            }
            return false;
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }

    public class RenderTexture : Texture
    {
        private bool created;

        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing = 1;

        public RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public bool Create()
        {
            // This always succeeds and allocates nothing, whereas Unity's Create can return false
            // when the texture cannot be made.
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }

        public bool IsCreated() => created;
    }

    /// <summary>A rectangle of a texture; pivot in pixels, bounds in world units (pixels / pixelsPerUnit).</summary>
    public class Sprite : Object
    {
        public Sprite()
        {
            pixelsPerUnit = 100f;
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                float ppu = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
                var size = new Vector3(rect.width / ppu, rect.height / ppu, 0f);
                var center = new Vector3((rect.width / 2f - pivot.x) / ppu, (rect.height / 2f - pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }

        /// <summary>pivot is normalized (0..1) over the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : string.Empty
            };
        }
    }
}
