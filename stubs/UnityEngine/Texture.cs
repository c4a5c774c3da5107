// Stand-in for the Unity engine's textures, Graphics.Blit and ImageConversion (real pixels in memory, no GPU).
using System;
using System.IO;

namespace UnityEngine
{
    public enum FilterMode
    {
        Bilinear,
        Trilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public enum TextureFormat
    {
        RGBA32,
    }

    public enum RenderTextureFormat
    {
        ARGB32,
    }

    public enum RenderTextureReadWrite
    {
        sRGB,
    }

    public class Texture : Object
    {
        // What rendering sees (the "GPU" copy), rows bottom-up like Unity: index = y * width + x.
        internal Color32[] _gpu = new Color32[0];
        internal int _w, _h;

        internal Texture()
        {
        }

        public virtual int width => _w;
        public virtual int height => _h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        internal Color32 GetPixel32(int x, int y) => _gpu[y * _w + x];

        // Bilinear sample at texel coordinates (texel centres at i + 0.5), clamped at the edges.
        internal Color32 Sample(float fx, float fy)
        {
            fx -= 0.5f;
            fy -= 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(Texel(x0, y0), Texel(x0 + 1, y0), tx);
            Color b = Color.Lerp(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }

        Color Texel(int x, int y) =>
            Color.FromColor32(GetPixel32(Math.Clamp(x, 0, _w - 1), Math.Clamp(y, 0, _h - 1)));

        internal override string Describe() => name + " " + width + "x" + height;

        internal override void AfterClone()
        {
            _gpu = (Color32[])_gpu.Clone();
        }
    }

    public sealed class Texture2D : Texture
    {
        // The script-side copy: SetPixels32/ReadPixels write here, Apply uploads it to _gpu.
        Color32[] _cpu;

        Texture2D()
        {
        }

        /// <summary>
        /// The format and mipChain arguments are ignored here, so pixels are always Color32 and no
        /// mip levels exist, unlike Unity, which honours both.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            _w = w;
            _h = h;
            _cpu = new Color32[w * h];
            _gpu = new Color32[w * h];
        }

        public Color32[] GetPixels32() => (Color32[])_cpu.Clone();

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, _cpu, _cpu.Length);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            // Both arguments are ignored, so the texture never becomes unreadable, unlike Unity,
            // where makeNoLongerReadable true drops the script-side copy and updateMipmaps
            // rebuilds the mip levels.
            _gpu = (Color32[])_cpu.Clone();
        }

        // Copies a rectangle of RenderTexture.active (bottom-left origin) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null) throw new InvalidOperationException("ReadPixels: no active RenderTexture (there is no screen here)");
            int sx = (int)source.xMin, sy = (int)source.yMin;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int rx = sx + x, ry = sy + y, dx = destX + x, dy = destY + y;
                    if (rx < 0 || ry < 0 || rx >= rt._w || ry >= rt._h || dx < 0 || dy < 0 || dx >= _w || dy >= _h) continue;
                    _cpu[dy * _w + dx] = rt.GetPixel32(rx, ry);
                }
            }
        }

        // Replaces size and pixels (both copies), as LoadImage does.
        internal void Load(int w, int h, Color32[] pixels)
        {
            Resize(w, h);
            Array.Copy(pixels, _cpu, _cpu.Length);
            Apply(false);
        }

        internal override void AfterClone()
        {
            base.AfterClone();
            _cpu = (Color32[])_cpu.Clone();
        }
    }

    public class RenderTexture : Texture
    {
        static int _temps;

        public static RenderTexture active { get; set; }

        RenderTexture()
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // Each call makes a new texture, the depth, format and readWrite arguments are
            // ignored, and ReleaseTemporary destroys it, unlike Unity, which pools temporaries for
            // reuse.
            return new RenderTexture
            {
                name = "TempBuffer " + ++_temps + " " + width + "x" + height,
                _w = width,
                _h = height,
                _gpu = new Color32[width * height],
            };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            DestroyImmediate(temp);
        }
    }

    public class Graphics
    {
        // Draws the source into dest, scaled to dest's size with bilinear filtering.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Always bilinear with edges clamped, unlike Unity's Blit, which samples with the
            // source texture's filterMode and wrapMode.
            float kx = source.width / (float)dest.width, ky = source.height / (float)dest.height;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest._gpu[y * dest._w + x] = source.Sample((x + 0.5f) * kx, (y + 0.5f) * ky);
        }
    }

    public static class ImageConversion
    {
        // PNG rows run top-down, texture rows bottom-up.
        static byte[] Flip(byte[] rgba, int w, int h)
        {
            byte[] o = new byte[rgba.Length];
            for (int y = 0; y < h; y++) Array.Copy(rgba, (h - 1 - y) * w * 4, o, y * w * 4, w * 4);
            return o;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            Color32[] px = tex.GetPixels32();
            byte[] rgba = new byte[px.Length * 4];
            for (int i = 0; i < px.Length; i++)
            {
                rgba[i * 4] = px[i].r;
                rgba[i * 4 + 1] = px[i].g;
                rgba[i * 4 + 2] = px[i].b;
                rgba[i * 4 + 3] = px[i].a;
            }
            using MemoryStream ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(Flip(rgba, tex.width, tex.height), tex.width, tex.height,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        // Decodes a PNG/JPG into the texture, resizing it; false (texture unchanged) when the data is not an image.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            StbImageSharp.ImageResult img;
            try
            {
                img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            byte[] rgba = Flip(img.Data, img.Width, img.Height);
            Color32[] px = new Color32[img.Width * img.Height];
            for (int i = 0; i < px.Length; i++)
                px[i] = new Color32(rgba[i * 4], rgba[i * 4 + 1], rgba[i * 4 + 2], rgba[i * 4 + 3]);
            tex.Load(img.Width, img.Height, px);
            return true;
        }
    }
}
