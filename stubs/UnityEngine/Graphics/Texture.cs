// Stand-in for the engine's textures and ScreenCapture: keep size, format, sampling settings and the pixels set, read and write PNG data; upload nothing to a GPU, and a screenshot is a cleared frame since nothing is rendered.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        private int Index(int x, int y)
        {
            // The engine clamps or repeats coordinates outside the texture by its wrap mode.
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = Math.Clamp(x, 0, width - 1);
                y = Math.Clamp(y, 0, height - 1);
            }
            return y * width + x;
        }

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
        }

        /// <summary>There is no GPU copy to update.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Nothing is rendered, so the source (the active render texture or the screen) holds no pixels: the block is cleared.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int j = 0; j < (int)source.height && destY + j < height; j++)
                for (int i = 0; i < (int)source.width && destX + i < width; i++)
                    pixels[(destY + j) * width + destX + i] = default;
        }

        /// <summary>Writes the pixels as an 8-bit RGBA PNG, rows from the top as image files keep them.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[height * (width * 4 + 1)];
            int k = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[k++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b; raw[k++] = c.a;
                }
            }
            using var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8; header[9] = 6;
            WriteChunk(output, "IHDR", header);
            using (var packed = new MemoryStream())
            {
                using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw);
                WriteChunk(output, "IDAT", packed.ToArray());
            }
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        /// <summary>There is no JPEG encoder here; like the engine when a texture cannot be encoded, this gives null.</summary>
        public byte[] EncodeToJPG(int quality = 75) => null;

        /// <summary>
        /// Reads an 8-bit RGB or RGBA PNG (the kind EncodeToPNG writes) and takes its size and pixels.
        /// Other data is not loaded: the texture is left as it was and false is returned.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
            int w = 0, h = 0, channels = 0;
            using var packed = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int len = ReadBigEndian(data, at);
                string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                int body = at + 8;
                if (type == "IHDR")
                {
                    w = ReadBigEndian(data, body);
                    h = ReadBigEndian(data, body + 4);
                    if (data[body + 8] != 8 || data[body + 12] != 0) return false;
                    channels = data[body + 9] == 6 ? 4 : data[body + 9] == 2 ? 3 : 0;
                    if (channels == 0) return false;
                }
                else if (type == "IDAT") packed.Write(data, body, len);
                else if (type == "IEND") break;
                at = body + len + 4;
            }
            if (w <= 0 || h <= 0) return false;
            int stride = w * channels;
            var raw = new byte[h * (stride + 1)];
            packed.Position = 0;
            using (var z = new ZLibStream(packed, CompressionMode.Decompress)) z.ReadExactly(raw);
            var rows = new byte[h * stride];
            for (int y = 0; y < h; y++)
            {
                byte filter = raw[y * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[y * (stride + 1) + 1 + i];
                    int left = i >= channels ? rows[y * stride + i - channels] : 0;
                    int up = y > 0 ? rows[(y - 1) * stride + i] : 0;
                    int upLeft = y > 0 && i >= channels ? rows[(y - 1) * stride + i - channels] : 0;
                    int p = left + up - upLeft, pa = Math.Abs(p - left), pb = Math.Abs(p - up), pc = Math.Abs(p - upLeft);
                    int predicted = filter switch
                    {
                        1 => left,
                        2 => up,
                        3 => (left + up) / 2,
                        4 => pa <= pb && pa <= pc ? left : pb <= pc ? up : upLeft,
                        _ => 0,
                    };
                    rows[y * stride + i] = (byte)(x + predicted);
                }
            }
            width = w;
            height = h;
            pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int k = y * stride + x * channels;
                    // Image rows run from the top; texture rows from the bottom.
                    pixels[(h - 1 - y) * w + x] = new Color32(rows[k], rows[k + 1], rows[k + 2], channels == 4 ? rows[k + 3] : (byte)255);
                }
            return true;
        }

        private static int ReadBigEndian(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

        private static void WriteBigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBigEndian(len, 0, data.Length);
            s.Write(len);
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, body, 4, data.Length);
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            WriteBigEndian(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }

    public sealed class Texture2DArray : Texture
    {
        public int depth { get; private set; }
    }

    public sealed class Texture3D : Texture
    {
        public int depth { get; private set; }
    }

    public sealed class Cubemap : Texture { }

    public class RenderTexture : Texture
    {
        /// <summary>The render target that reads and blits use; null means the screen.</summary>
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
            => new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp) active = null;
        }

        /// <summary>Nothing is held on a GPU, so there are no contents to discard.</summary>
        public void DiscardContents() { }

        /// <summary>Nothing is held on a GPU; a released texture is no longer the active target.</summary>
        public void Release()
        {
            if (active == this) active = null;
        }
    }

    public class CustomRenderTexture : RenderTexture
    {
        public CustomRenderTexture(int width, int height) : base(width, height, 0, RenderTextureFormat.ARGB32) { }
        public Material material { get; set; }
        public Material initializationMaterial { get; set; }
        public CustomRenderTextureInitializationSource initializationSource { get; set; }

        /// <summary>Nothing is rendered: initializing and updating draw nothing.</summary>
        public void Initialize() { }
        public void Update() { }
    }

    public enum CustomRenderTextureInitializationSource { TextureAndColor, Material }

    public sealed class Sprite : Object { }

    public static class ScreenCapture
    {
        /// <summary>Nothing is rendered, so the screen holds no picture: a cleared frame of the screen's size.</summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);

        /// <summary>Writes that cleared frame as a PNG file.</summary>
        public static void CaptureScreenshot(string filename) => File.WriteAllBytes(filename, CaptureScreenshotAsTexture().EncodeToPNG());
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, RHalf = 15, RGBAHalf = 17, RFloat = 18, RGBAFloat = 20 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9, RFloat = 14, RHalf = 15 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
}
