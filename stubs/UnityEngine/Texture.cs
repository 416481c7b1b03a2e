// Stand-in for the Unity engine: textures (Texture, Texture2D, RenderTexture, Cubemap) and their enums. A
// Texture2D or Cubemap holds its pixels in memory; a RenderTexture holds its size and format (nothing renders into
// it). Image files are not decoded.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live in managed arrays: Texture2D keeps rows bottom first at y * width + x,
    /// GetPixelBilinear blends four GetPixel reads, and EncodeToPNG passes the array to Png, which
    /// writes the rows top first with a filter byte each, packs them with zlib and wraps them in
    /// CRC-checked chunks.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        RGB565 = 4,
        ARGB4444 = 5,
        Default = 7
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum CubemapFace
    {
        PositiveX = 0,
        NegativeX = 1,
        PositiveY = 2,
        NegativeY = 3,
        PositiveZ = 4,
        NegativeZ = 5
    }

    public class Texture : Object
    {
        internal int _width, _height;

        public virtual int width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual int height
        {
            get { return _height; }
            set { _height = value; }
        }

        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        /// <summary>
        /// The mipmap argument is ignored here, while Unity builds a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            _width = Math.Max(width, 0);
            _height = Math.Max(height, 0);
            this.format = format;
            _pixels = new Color[_width * _height];
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped here, whatever wrapMode is, while Unity
            // repeats them when wrapMode is Repeat.
            if (_width == 0 || _height == 0) return new Color(0f, 0f, 0f, 0f);
            x = Mathf.Clamp(x, 0, _width - 1);
            y = Mathf.Clamp(y, 0, _height - 1);
            return _pixels[y * _width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _width && y < _height) _pixels[y * _width + x] = color;
        }

        // Colour at a point given 0..1 across the texture, blended between the four nearest pixels.
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * _width - 0.5f, y = v * _height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors != null) Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
            }
        }

        /// <summary>
        /// Apply does nothing here, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        public bool Resize(int width, int height)
        {
            _width = Math.Max(width, 0);
            _height = Math.Max(height, 0);
            _pixels = new Color[_width * _height];
            return true;
        }

        // Copies pixels of the active render texture; render textures hold no pixels here, so they read clear.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 0f));
            }
        }

        // The pixels as an uncompressed PNG image.
        public byte[] EncodeToPNG() { return Png.Encode(_width, _height, _pixels); }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width;
            _height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool isPowerOfTwo { get; set; }

        bool _created;

        public bool Create()
        {
            // Only a flag is set here, while Unity allocates the GPU surface.
            _created = true;
            return true;
        }

        public bool IsCreated() { return _created; }

        public void Release() { _created = false; }

        public void DiscardContents() { }
    }

    public class Cubemap : Texture
    {
        readonly Color[][] _faces = new Color[6][];

        public Cubemap(int size, TextureFormat format, bool mipmap)
        {
            _width = _height = size;
            for (int i = 0; i < 6; i++) _faces[i] = new Color[size * size];
        }

        public Color[] GetPixels(CubemapFace face) { return (Color[])_faces[(int)face].Clone(); }

        // Only the top mip level is kept.
        public void SetPixels(Color[] colors, CubemapFace face, int miplevel = 0)
        {
            if (colors != null && miplevel == 0) Array.Copy(colors, _faces[(int)face], Math.Min(colors.Length, _faces[(int)face].Length));
        }

        public void Apply() { }
    }

    // Writes RGBA pixels (bottom row first, as textures keep them) as a PNG file's bytes.
    internal static class Png
    {
        static uint[] _crcTable;

        internal static byte[] Encode(int width, int height, Color[] pixels)
        {
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw.WriteByte(ToByte(c.r));
                    raw.WriteByte(ToByte(c.g));
                    raw.WriteByte(ToByte(c.b));
                    raw.WriteByte(ToByte(c.a));
                }
            }
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            PutInt(header, 0, width);
            PutInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float v) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }

        static void PutInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            PutInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte[] data, int start, int count)
        {
            if (_crcTable == null)
            {
                _crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    _crcTable[n] = c;
                }
            }
            for (int i = start; i < start + count; i++) crc = _crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
