// Stand-in for Unity's engine: Texture, Texture2D, Cubemap and their enums. Not Unity's code; only what World Builder calls.
// Pixels are kept for real (bottom-left origin like Unity): 8-bit formats as Color32, float formats as Color.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        RGB9e5Float = 22,
        BC6H = 24,
        BC7 = 25,
        BC4 = 26,
        BC5 = 27,
        RG16 = 62,
        R8 = 63,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public enum CubemapFace
    {
        Unknown = -1,
        PositiveX = 0,
        NegativeX = 1,
        PositiveY = 2,
        NegativeY = 3,
        PositiveZ = 4,
        NegativeZ = 5,
    }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public virtual bool isReadable => true;
    }

    // One image worth of pixels, row by row from the bottom row up.
    internal sealed class PixelStore
    {
        public readonly int Width;
        public readonly int Height;
        public readonly TextureFormat Format;
        private readonly Color32[] m_Bytes;
        private readonly Color[] m_Floats;
        private readonly bool m_Opaque;

        public PixelStore(int width, int height, TextureFormat format)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture dimensions must not be negative");
            }
            Width = width;
            Height = height;
            Format = format;
            m_Opaque = !HasAlpha(format);
            if (IsFloat(format))
            {
                m_Floats = new Color[width * height];
            }
            else
            {
                // Compressed formats such as DXT1, DXT5 or BC7 are kept here as plain uncompressed
                // pixels, so no block compression or its loss of detail happens, unlike Unity,
                // which stores the compressed blocks.
                m_Bytes = new Color32[width * height];
            }
        }

        public int Length => Width * Height;

        public static bool IsFloat(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.RHalf:
                case TextureFormat.RGHalf:
                case TextureFormat.RGBAHalf:
                case TextureFormat.RFloat:
                case TextureFormat.RGFloat:
                case TextureFormat.RGBAFloat:
                case TextureFormat.RGB9e5Float:
                case TextureFormat.BC6H:
                    return true;
                default:
                    return false;
            }
        }

        public static bool HasAlpha(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.ARGB4444:
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                case TextureFormat.DXT5:
                case TextureFormat.RGBA4444:
                case TextureFormat.BGRA32:
                case TextureFormat.RGBAHalf:
                case TextureFormat.RGBAFloat:
                case TextureFormat.BC7:
                    return true;
                default:
                    return false;
            }
        }

        private static int ColorChannels(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.R8:
                case TextureFormat.R16:
                case TextureFormat.RHalf:
                case TextureFormat.RFloat:
                case TextureFormat.BC4:
                    return 1;
                case TextureFormat.RG16:
                case TextureFormat.RGHalf:
                case TextureFormat.RGFloat:
                case TextureFormat.BC5:
                    return 2;
                default:
                    return 3;
            }
        }

        private Color Mask(Color c)
        {
            int channels = ColorChannels(Format);
            if (channels < 3)
            {
                c.b = 0f;
            }
            if (channels < 2)
            {
                c.g = 0f;
            }
            if (!HasAlpha(Format))
            {
                c.a = 1f;
            }
            return c;
        }

        // Formats without alpha read as opaque (also pixels never written).
        public Color Get(int i)
        {
            Color c = m_Floats != null ? m_Floats[i] : (Color)m_Bytes[i];
            if (m_Opaque)
            {
                c.a = 1f;
            }
            return c;
        }

        public Color32 Get32(int i)
        {
            Color32 c = m_Bytes != null ? m_Bytes[i] : (Color32)m_Floats[i];
            if (m_Opaque)
            {
                c.a = 255;
            }
            return c;
        }

        public void Set(int i, Color c)
        {
            c = Mask(c);
            if (m_Floats != null)
            {
                m_Floats[i] = c;
            }
            else
            {
                m_Bytes[i] = c;
            }
        }

        public void Set32(int i, Color32 c)
        {
            if (m_Bytes != null)
            {
                m_Bytes[i] = (Color32)Mask(c);
            }
            else
            {
                m_Floats[i] = Mask(c);
            }
        }

        // Index of (x, y) after applying the wrap mode, as Unity does for GetPixel/SetPixel.
        public int Index(int x, int y, TextureWrapMode wrap)
        {
            return Wrap(y, Height, wrap) * Width + Wrap(x, Width, wrap);
        }

        private static int Wrap(int v, int size, TextureWrapMode wrap)
        {
            if (size <= 0)
            {
                return 0;
            }
            switch (wrap)
            {
                case TextureWrapMode.Repeat:
                    v %= size;
                    return v < 0 ? v + size : v;
                case TextureWrapMode.Mirror:
                {
                    int period = size * 2;
                    v %= period;
                    if (v < 0)
                    {
                        v += period;
                    }
                    return v < size ? v : period - 1 - v;
                }
                case TextureWrapMode.MirrorOnce:
                    if (v < 0)
                    {
                        v = -v - 1;
                    }
                    return v < size ? v : size - 1;
                default:
                    return v < 0 ? 0 : (v >= size ? size - 1 : v);
            }
        }

        public Color Bilinear(float u, float v, TextureWrapMode wrap)
        {
            if (Length == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            float fx = u * Width - 0.5f;
            float fy = v * Height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color c00 = Get(Index(x0, y0, wrap));
            Color c10 = Get(Index(x0 + 1, y0, wrap));
            Color c01 = Get(Index(x0, y0 + 1, wrap));
            Color c11 = Get(Index(x0 + 1, y0 + 1, wrap));
            Color bottom = c00 + (c10 - c00) * tx;
            Color top = c01 + (c11 - c01) * tx;
            return bottom + (top - bottom) * ty;
        }

        public Color[] GetBlock(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    result[row * blockWidth + col] = Get((y + row) * Width + x + col);
                }
            }
            return result;
        }

        public void SetBlock(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    Set((y + row) * Width + x + col, colors[row * blockWidth + col]);
                }
            }
        }

        private void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > Width || y + blockHeight > Height)
            {
                throw new ArgumentException(string.Format("Texture rectangle is out of bounds ({0} + {1} > {2} or {3} + {4} > {5})", x, blockWidth, Width, y, blockHeight, Height));
            }
        }

        public static int MipCount(int width, int height)
        {
            int size = Math.Max(width, height);
            int count = 1;
            while (size > 1)
            {
                size >>= 1;
                count++;
            }
            return count;
        }

        // Pixels of a mip level, made by successive 2x2 box filtering of the level above.
        public Color[] GetMip(int level)
        {
            Color[] pixels = GetBlock(0, 0, Width, Height);
            int w = Width;
            int h = Height;
            for (int l = 0; l < level; l++)
            {
                int nw = Math.Max(1, w >> 1);
                int nh = Math.Max(1, h >> 1);
                var next = new Color[nw * nh];
                for (int y = 0; y < nh; y++)
                {
                    for (int x = 0; x < nw; x++)
                    {
                        int x0 = Math.Min(x * 2, w - 1);
                        int x1 = Math.Min(x * 2 + 1, w - 1);
                        int y0 = Math.Min(y * 2, h - 1);
                        int y1 = Math.Min(y * 2 + 1, h - 1);
                        next[y * nw + x] = (pixels[y0 * w + x0] + pixels[y0 * w + x1] + pixels[y1 * w + x0] + pixels[y1 * w + x1]) * 0.25f;
                    }
                }
                pixels = next;
                w = nw;
                h = nh;
            }
            return pixels;
        }
    }

    public class Texture2D : Texture
    {
        private PixelStore m_Store;
        private bool m_MipChain;
        private bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // The linear flag is ignored in this stub; in Unity it chooses linear rather than sRGB
            // color space for the texture.
            m_Store = new PixelStore(width, height, textureFormat);
            m_MipChain = mipChain;
        }

        public override int width => m_Store.Width;
        public override int height => m_Store.Height;
        public TextureFormat format => m_Store.Format;
        public int mipmapCount => m_MipChain ? PixelStore.MipCount(width, height) : 1;
        public override bool isReadable => m_Readable;

        public bool Reinitialize(int width, int height)
        {
            return Reinitialize(width, height, format, m_MipChain);
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Store = new PixelStore(width, height, format);
            m_MipChain = hasMipMap;
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Store.Length == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return m_Store.Get(m_Store.Index(x, y, wrapMode));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (m_Store.Length == 0)
            {
                return;
            }
            m_Store.Set(m_Store.Index(x, y, wrapMode), color);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            return m_Store.Bilinear(u, v, wrapMode);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0);
        }

        public Color[] GetPixels(int miplevel)
        {
            return miplevel == 0 ? m_Store.GetBlock(0, 0, width, height) : m_Store.GetMip(miplevel);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            return m_Store.GetBlock(x, y, blockWidth, blockHeight);
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(colors, 0);
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            // Only the top level is kept; lower levels are derived from it when read.
            if (miplevel == 0)
            {
                m_Store.SetBlock(0, 0, width, height, colors);
            }
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            m_Store.SetBlock(x, y, blockWidth, blockHeight, colors);
        }

        public void Apply()
        {
            Apply(true, false);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            // Nothing is sent to the GPU and no mip levels are rebuilt in this stub, since lower
            // levels are computed on each read; Unity's Apply uploads the pixels and, with
            // updateMipmaps, regenerates the mip chain.
            if (makeNoLongerReadable)
            {
                // Only the flag changes: the pixels stay and GetPixels or SetPixels keep working,
                // whereas Unity frees the CPU copy so that reading a non-readable texture fails.
                m_Readable = false;
            }
        }

        // Decodes PNG/JPG (and the other formats stb_image reads) and replaces size, format and pixels.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
            {
                return false;
            }
            bool isJpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            var store = new PixelStore(image.Width, image.Height, isJpg ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            byte[] bytes = image.Data;
            for (int y = 0; y < image.Height; y++)
            {
                int src = (image.Height - 1 - y) * image.Width * 4;
                int dst = y * image.Width;
                for (int x = 0; x < image.Width; x++, src += 4)
                {
                    store.Set32(dst + x, new Color32(bytes[src], bytes[src + 1], bytes[src + 2], bytes[src + 3]));
                }
            }
            m_Store = store;
            m_Readable = !markNonReadable;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = PixelStore.HasAlpha(format);
            var components = alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDownBytes(alpha), width, height, components, stream);
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG()
        {
            return EncodeToJPG(75);
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownBytes(false), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Math.Max(1, Math.Min(100, quality)));
                return stream.ToArray();
            }
        }

        private byte[] TopDownBytes(bool alpha)
        {
            int channels = alpha ? 4 : 3;
            var bytes = new byte[width * height * channels];
            int i = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_Store.Get32(y * width + x);
                    bytes[i++] = c.r;
                    bytes[i++] = c.g;
                    bytes[i++] = c.b;
                    if (alpha)
                    {
                        bytes[i++] = c.a;
                    }
                }
            }
            return bytes;
        }

        // Used by the HDR loader: takes float RGB rows given top-down.
        internal void LoadFloatRgbTopDown(float[] data, int width, int height, int channels)
        {
            var store = new PixelStore(width, height, TextureFormat.RGBAFloat);
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width * channels;
                for (int x = 0; x < width; x++, src += channels)
                {
                    float a = channels > 3 ? data[src + 3] : 1f;
                    store.Set(y * width + x, new Color(data[src], data[src + 1], data[src + 2], a));
                }
            }
            m_Store = store;
        }
    }

    public class Cubemap : Texture
    {
        private readonly PixelStore[] m_Faces = new PixelStore[6];
        private readonly bool m_MipChain;

        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            for (int i = 0; i < 6; i++)
            {
                m_Faces[i] = new PixelStore(width, width, format);
            }
            m_MipChain = mipChain;
            wrapMode = TextureWrapMode.Clamp;
        }

        public override int width => m_Faces[0].Width;
        public override int height => m_Faces[0].Height;
        public TextureFormat format => m_Faces[0].Format;
        public int mipmapCount => m_MipChain ? PixelStore.MipCount(width, height) : 1;

        private PixelStore Face(CubemapFace face)
        {
            if (face < CubemapFace.PositiveX || face > CubemapFace.NegativeZ)
            {
                throw new ArgumentException("Invalid cubemap face: " + face);
            }
            return m_Faces[(int)face];
        }

        public void SetPixels(Color[] colors, CubemapFace face)
        {
            SetPixels(colors, face, 0);
        }

        public void SetPixels(Color[] colors, CubemapFace face, int miplevel)
        {
            // Writes to any level other than 0 are dropped, because lower levels are derived from
            // level 0 when read; Unity keeps separate pixels for each mip level.
            if (miplevel == 0)
            {
                Face(face).SetBlock(0, 0, width, height, colors);
            }
        }

        public Color[] GetPixels(CubemapFace face)
        {
            return GetPixels(face, 0);
        }

        public Color[] GetPixels(CubemapFace face, int miplevel)
        {
            return Face(face).GetMip(miplevel);
        }

        public void SetPixel(CubemapFace face, int x, int y, Color color)
        {
            PixelStore store = Face(face);
            store.Set(store.Index(x, y, TextureWrapMode.Clamp), color);
        }

        public Color GetPixel(CubemapFace face, int x, int y)
        {
            PixelStore store = Face(face);
            return store.Get(store.Index(x, y, TextureWrapMode.Clamp));
        }

        /// <summary>
        /// Empty in this stub: pixels set on a face are already what GetPixels returns, while
        /// Unity's Apply uploads the faces to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Both arguments are ignored: mip levels are derived on read and the cubemap never becomes
        /// non-readable, whereas in Unity makeNoLongerReadable frees its CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }
    }
}
