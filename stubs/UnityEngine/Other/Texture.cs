// Stand-in for the Unity engine: Texture, Texture2D (pixels in memory, PNG/JPEG through System.Drawing), RenderTexture, Sprite.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Clamp }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class RenderTexture : Texture
    {
    }

    // Pixels are kept as Color32, row 0 at the bottom as in Unity.
    public class Texture2D : Texture
    {
        Color32[] pixels;
        int w, h;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The format and mipChain arguments are ignored, and pixels are always held as
            // Color32; Unity stores the texture in the given format and builds mip levels when
            // mipChain is true.
            Reinit(width, height);
        }

        public override int width { get => w; set { } }
        public override int height { get => h; set { } }

        void Reinit(int width, int height)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color32[w * h];
        }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return Math.Min(Math.Max(v, 0), size - 1);
            v %= size;
            return v < 0 ? v + size : v;
        }

        public Color GetPixel(int x, int y) => w == 0 || h == 0 ? new Color() : (Color)pixels[Wrap(y, h) * w + Wrap(x, w)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color;
        }

        public Color[] GetPixels()
        {
            var result = new Color[pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i];
        }

        /// <summary>
        /// An empty body here because pixels stay in memory; Unity's Apply uploads the changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public bool Resize(int width, int height)
        {
            Reinit(width, height);
            return true;
        }

        // Nothing is rendered, so the screen read back is black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var black = new Color32(0, 0, 0, 255);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x >= 0 && destY + y >= 0 && destX + x < w && destY + y < h) pixels[(destY + y) * w + destX + x] = black;
        }

        internal bool Decode(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                using (var stream = new MemoryStream(data))
                using (var bmp = new Bitmap(stream))
                {
                    Reinit(bmp.Width, bmp.Height);
                    var lk = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var row = new byte[w * 4];
                    for (int y = 0; y < h; y++)
                    {
                        Marshal.Copy(lk.Scan0 + y * lk.Stride, row, 0, row.Length);
                        int o = (h - 1 - y) * w;
                        for (int x = 0; x < w; x++) pixels[o + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                    }
                    bmp.UnlockBits(lk);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal byte[] Encode(ImageFormat imageFormat, long quality)
        {
            if (w == 0 || h == 0) return null;
            bool jpg = imageFormat.Equals(ImageFormat.Jpeg);
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                var lk = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[w * 4];
                for (int y = 0; y < h; y++)
                {
                    int o = (h - 1 - y) * w;
                    for (int x = 0; x < w; x++)
                    {
                        var c = pixels[o + x];
                        row[x * 4] = c.b; row[x * 4 + 1] = c.g; row[x * 4 + 2] = c.r; row[x * 4 + 3] = jpg ? (byte)255 : c.a;
                    }
                    Marshal.Copy(row, 0, lk.Scan0 + y * lk.Stride, row.Length);
                }
                bmp.UnlockBits(lk);
                if (jpg)
                {
                    var codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                    var ps = new EncoderParameters(1);
                    ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                    bmp.Save(stream, codec, ps);
                }
                else bmp.Save(stream, imageFormat);
                return stream.ToArray();
            }
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode(ImageFormat.Png, 0);
        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.Encode(ImageFormat.Jpeg, Math.Min(Math.Max(quality, 1), 100));
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Decode(data);
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// Only rect is kept; the texture and pivot arguments are dropped, while Unity's sprite
        /// records both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { rect = rect };
    }
}
