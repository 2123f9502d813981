// Stand-in for UnityEngine's rendering types (Sprite, textures, Material, Camera, Canvas, renderers, particles):
// plain stand-in. Textures hold sizes and pixels; nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's rendering types without drawing anything. Texture2D holds its size and a
    /// pixel array. A RenderTexture never receives pixels, and the camera, canvas, renderer and
    /// particle types only store their properties.
    /// </summary>
    public class Sprite : Object
    {
        Texture2D m_texture;

        public Texture2D texture
        {
            get
            {
                if (m_texture == null)
                {
                    m_texture = new Texture2D(4, 4);
                    m_texture.name = name;
                }
                return m_texture;
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.m_texture = texture;
            s.name = texture != null ? texture.name : "";
            return s;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_pixels;

        public Texture2D() : this(4, 4)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            colors.CopyTo(m_pixels, 0);
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int dx = destX + x;
                    int dy = destY + y;
                    if (dx < width && dy < height)
                    {
                        // m_pixels of RenderTexture is never written, so this always stores
                        // Color.clear. Unity instead copies what was rendered into the active
                        // render texture.
                        m_pixels[dy * width + dx] = rt != null ? rt.GetPixel((int)source.x + x, (int)source.y + y) : Color.clear;
                    }
                }
            }
        }

        /// <summary>
        /// Empty here because the pixels already live in m_pixels. Unity uploads the pixels to the
        /// GPU.
        /// </summary>
        public void Apply()
        {
        }

        public bool LoadImage(byte[] data)
        {
            // Reads the size from a PNG header; the pixels stay blank.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            m_pixels = new Color[width * height];
            return true;
        }

        /// <summary>An 8-bit RGBA PNG of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] header = new byte[13];
                WriteInt(header, 0, width);
                WriteInt(header, 4, height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                using (MemoryStream raw = new MemoryStream())
                {
                    using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                    {
                        // Rows are written from the top row (height - 1) down, because PNG stores
                        // rows top first.
                        for (int y = height - 1; y >= 0; y--)
                        {
                            z.WriteByte(0);
                            for (int x = 0; x < width; x++)
                            {
                                Color32 c = m_pixels[y * width + x];
                                z.Write(new byte[] { c.r, c.g, c.b, c.a }, 0, 4);
                            }
                        }
                    }
                    WriteChunk(png, "IDAT", raw.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        Color[] m_pixels;

        public RenderTexture() : this(256, 256, 24)
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        internal Color GetPixel(int x, int y)
        {
            if (m_pixels == null || x < 0 || y < 0 || x >= width || y >= height)
            {
                return Color.clear;
            }
            return m_pixels[y * width + x];
        }

        public void Release()
        {
            m_pixels = null;
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    /// <summary>A device without a camera: no devices, blank frames.</summary>
    public sealed class WebCamTexture : Texture
    {
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            width = requestedWidth;
            height = requestedHeight;
        }

        public static WebCamDevice[] devices
        {
            get { return new WebCamDevice[0]; }
        }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public Color[] GetPixels()
        {
            return new Color[width * height];
        }
    }

    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            color = source.color;
        }

        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            // Returns any Camera in the scene. Unity returns the first enabled camera tagged
            // "MainCamera".
            get { return Object.FindObjectOfType<Camera>(); }
        }
    }

    public sealed class Canvas : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public sealed class SpriteMask : Renderer
    {
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startRotation { get; set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Does nothing, because this stub holds no particles to remove.
        /// </summary>
        public void Clear()
        {
        }
    }
}
