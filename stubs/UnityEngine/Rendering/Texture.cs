// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, ImageConversion and ScreenCapture: sizes
// and pixels kept; nothing is rendered, so what a texture reads back from the screen is black.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        internal int m_Width = 1, m_Height = 1;

        public int width => m_Width;
        public int height => m_Height;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;

        Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException($"Texture2D: width and height must be positive ({width}x{height}).");
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Pixels = new Color32[width * height];
        }

        public TextureFormat format { get; private set; }


        // Copies the rectangle of the active render target to (destX, destY): nothing was drawn, so it is black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < destY + (int)source.height && y < m_Height; y++)
                for (int x = destX; x < destX + (int)source.width && x < m_Width; x++)
                    if (x >= 0 && y >= 0) m_Pixels[y * m_Width + x] = new Color32(0, 0, 0, 255);
        }

        /// <summary>
        /// Apply does nothing in this stub; in Unity it uploads the pixel changes made on the CPU
        /// to the GPU.
        /// </summary>
        public void Apply() { }

        internal Color32[] Pixels => m_Pixels;
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }

        /// <summary>
        /// depth is ignored in this stub; in Unity it sets the bit depth of the texture's depth
        /// buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>
        /// Each call builds a new texture in this stub, whereas Unity hands out pooled textures and
        /// reuses a released one with matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);

        public static void ReleaseTemporary(RenderTexture temp)
        {
            // This stub destroys the texture, where Unity returns it to the pool for reuse.
            if (temp != null) Destroy(temp);
        }
    }

    public static class ScreenCapture
    {
        // What the screen shows is copied into the texture: nothing is rendered here, so it only needs to exist.
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
            if (renderTexture == null) throw new ArgumentNullException(nameof(renderTexture));
        }
    }

    public static class ImageConversion
    {
        // A PNG of the texture's pixels: 8-bit RGB for RGB24, else RGBA.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            int w = tex.width, h = tex.height;
            byte[] raw = new byte[(w * channels + 1) * h];
            Color32[] px = tex.Pixels;
            int o = 0;
            for (int y = h - 1; y >= 0; y--) // PNG rows run top to bottom, texture rows bottom to top
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)w);
            WriteBigEndian(header, 4, (uint)h);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", header);
            MemoryStream data = new MemoryStream();
            using (ZLibStream z = new ZLibStream(data, CompressionLevel.Fastest, true)) z.Write(raw);
            WriteChunk(png, "IDAT", data.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, crc);
            s.Write(tail);
        }

        static uint Crc(uint crc, byte[] bytes, int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
