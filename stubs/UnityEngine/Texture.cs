// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture): pixels in memory, rows
// bottom-up as in Unity; EncodeToPNG and LoadImage are a real PNG codec through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        protected Color32[] phPixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            phPixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() { return (Color32[])phPixels.Clone(); }

        public void SetPixels32(Color32[] colors) { phPixels = (Color32[])colors.Clone(); }

        /// <summary>
        /// Empty here because pixels live only in memory, while Unity's Apply uploads changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (MemoryStream ms = new MemoryStream())
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = phPixels[(height - 1 - y) * width + x];
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                }
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        // 画像として読めなければ false を返し、テクスチャはそのまま
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (Bitmap bmp = new Bitmap(ms))
                {
                    width = bmp.Width;
                    height = bmp.Height;
                    phPixels = new Color32[width * height];
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            System.Drawing.Color c = bmp.GetPixel(x, y);
                            phPixels[(height - 1 - y) * width + x] = new Color32(c.R, c.G, c.B, c.A);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class RenderTexture : Texture
    {
        public int antiAliasing = 1;

        /// <summary>
        /// Depth and format are ignored here; Unity's RenderTexture keeps both.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }
}
