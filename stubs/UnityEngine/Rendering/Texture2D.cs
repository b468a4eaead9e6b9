// Stand-in for the engine (UnityEngine.Texture2D): keeps its pixels (row 0 at the bottom); PNG and JPG go through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored: this stub keeps a single level of pixels, where the engine also
        /// allocates mipmap levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        // Instantiate gives a texture with its own pixels.
        internal override Object CloneAsset()
        {
            var copy = new Texture2D(width, height, format, false) { name = name, filterMode = filterMode };
            copy.SetPixels(m_Pixels);
            return copy;
        }

        public TextureFormat format { get; private set; }

        void Allocate(int w, int h)
        {
            width = w;
            height = h;
            m_Pixels = new Color[w * h];
        }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here; the engine clamps or repeats them
        /// according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_Pixels[y * width + x];
        }

        // The four pixels around (u, v) mixed by nearness, edges clamped.
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                m_Pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++)
                m_Pixels[i] = colors[i];
        }

        /// <summary>
        /// Apply does nothing in this stub because reads come straight from m_Pixels; the engine
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Nothing is rendered, so the active render target holds no pixels to read: the texture keeps its own.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        public byte[] EncodeToPNG() { return Encode(ImageFormat.Png); }
        public byte[] EncodeToJPG() { return Encode(ImageFormat.Jpeg); }
        /// <summary>
        /// quality is ignored here, so the output matches the other JPG overload; the engine uses
        /// it to set the compression.
        /// </summary>
        public byte[] EncodeToJPG(int quality) { return Encode(ImageFormat.Jpeg); }

        byte[] Encode(ImageFormat imageFormat)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = m_Pixels[(height - 1 - y) * width + x];
                        row[x * 4] = c.b;
                        row[x * 4 + 1] = c.g;
                        row[x * 4 + 2] = c.r;
                        row[x * 4 + 3] = c.a;
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bitmap.UnlockBits(data);
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, imageFormat);
                    return stream.ToArray();
                }
            }
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        /// <summary>
        /// markNonReadable is ignored in this stub; the engine drops its CPU copy of the pixels
        /// when it is true.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            try
            {
                using (var stream = new MemoryStream(data))
                using (var image = new Bitmap(stream))
                using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bitmap))
                        g.DrawImage(image, 0, 0, image.Width, image.Height);
                    Allocate(bitmap.Width, bitmap.Height);
                    var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                        for (int x = 0; x < width; x++)
                            m_Pixels[(height - 1 - y) * width + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                    }
                    bitmap.UnlockBits(bits);
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
