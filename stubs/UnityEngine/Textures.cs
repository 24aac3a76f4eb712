// Stand-in for the Unity engine's textures (UnityEngine): pixel buffers in memory, row 0 at the bottom as in
// the engine, and a real PNG encoder for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    public enum FilterMode
    {
        Bilinear = 1,
    }

    public class Texture : Object
    {
        internal Color32[] Pixels;

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            Pixels = new Color32[width * height];
        }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D _white;

        /// <summary>
        /// Format and mip chain are ignored in this stub, so every texture holds one level of
        /// Color32; Unity allocates storage to match both.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (_white) return _white;
                _white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                Array.Fill(_white.Pixels, new Color32(255, 255, 255, 255));
                return _white;
            }
        }

        public void SetPixel(int x, int y, Color color) => Pixels[y * width + x] = color;

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Pixels, Pixels.Length);

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        /// <summary>Copies the area of RenderTexture.active to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            for (int x = 0; x < (int)source.width; x++)
            {
                int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                if (sx < from.width && sy < from.height && dx < width && dy < height)
                    Pixels[dy * width + dx] = from.Pixels[sy * from.width + sx];
            }
        }

        /// <summary>
        /// Empty in this stub, because the pixel array is the only copy; Unity uploads the CPU-side
        /// changes to the GPU here.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;

        private RenderTexture(int width, int height) : base(width, height)
        {
        }

        /// <summary>
        /// This stub always makes a fresh texture and ignores the depth buffer and format, where
        /// Unity reuses textures from a pool; ReleaseTemporary likewise destroys the texture
        /// instead of returning it to a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }

    public static class ImageConversion
    {
        /// <summary>An 8-bit RGBA PNG of the texture, top row first.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var raw = new MemoryStream();
            for (int y = tex.height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 c = tex.Pixels[y * tex.width + x];
                    raw.Write(new[] { c.r, c.g, c.b, c.a });
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new List<byte>();
            header.AddRange(BigEndian(tex.width));
            header.AddRange(BigEndian(tex.height));
            header.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static void Chunk(Stream png, string type, byte[] data)
        {
            png.Write(BigEndian(data.Length));
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            png.Write(body);
            png.Write(BigEndian((int)Crc(body)));
        }

        private static uint Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
