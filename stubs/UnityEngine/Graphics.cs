// Stand-in for the Unity engine's graphics: textures (pixels as Color32, bottom row first), PNG and
// JPEG through StbImageSharp and StbImageWriteSharp, sprites, materials, the Resources folder, the
// Animator (triggers recorded) and LayerMask's fixed table. The renderer itself is in Camera.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8, RGB24, ARGB32, RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        internal Color32[] pixels;
    }

    public sealed class Texture2D : Texture
    {
        internal bool hasAlpha;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            hasAlpha = format != TextureFormat.RGB24;
            pixels = new Color32[width * height];
        }

        internal void Resize(int w, int h, bool alpha)
        {
            width = w;
            height = h;
            hasAlpha = alpha;
            pixels = new Color32[w * h];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels32: wrong number of pixels");
            for (int i = 0; i < colors.Length; i++) pixels[i] = Fit(colors[i]);
        }


        Color32 Fit(Color32 c)
        {
            if (!hasAlpha) c.a = 255;
            return c;
        }

        /// <summary>
        /// Does nothing: pixel writes land in the pixel array at once, while Unity only uploads
        /// them to the GPU on Apply.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies a rectangle of RenderTexture.active into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            // Throws when no RenderTexture is active, unlike Unity, which then reads from the
            // screen.
            if (rt == null) throw new InvalidOperationException("ReadPixels: no active RenderTexture");
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                int ty = destY + y, ry = sy + y;
                if (ty < 0 || ty >= height || ry < 0 || ry >= rt.height) continue;
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x, rx = sx + x;
                    if (tx < 0 || tx >= width || rx < 0 || rx >= rt.width) continue;
                    pixels[ty * width + tx] = Fit(rt.pixels[ry * rt.width + rx]);
                }
            }
        }

        public bool LoadImage(byte[] data) => ImageConversion.LoadImage(this, data);
        public byte[] EncodeToPNG() => ImageConversion.EncodeToPNG(this);
        public byte[] EncodeToJPG() => ImageConversion.EncodeToJPG(this);
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPEG into the texture, which takes the image's size.</summary>
        public static bool LoadImage(this Texture2D texture, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            bool alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            texture.Resize(image.Width, image.Height, alpha);
            for (int y = 0; y < image.Height; y++)
            {
                int row = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++)
                {
                    int i = row + x * 4;
                    texture.pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }

        static byte[] TopRowFirst(Texture2D texture, int components)
        {
            var data = new byte[texture.width * texture.height * components];
            for (int y = 0; y < texture.height; y++)
                for (int x = 0; x < texture.width; x++)
                {
                    Color32 c = texture.pixels[y * texture.width + x];
                    int i = ((texture.height - 1 - y) * texture.width + x) * components;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    if (components == 4) data[i + 3] = c.a;
                }
            return data;
        }

        public static byte[] EncodeToPNG(this Texture2D texture)
        {
            int comps = texture.hasAlpha ? 4 : 3;
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(TopRowFirst(texture, comps), texture.width, texture.height,
                comps == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D texture)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(TopRowFirst(texture, 3), texture.width, texture.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 75);
            return stream.ToArray();
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rectangle's bottom left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public sealed class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Files under the resources folder: an image loads as a Sprite named after the file, any
    /// other file (NAME.bytes, NAME.txt) as a TextAsset.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

        public static string Root { get; set; } = Path.GetFullPath("Resources");

        static Object LoadFile(string file)
        {
            if (cache.TryGetValue(file, out var o)) return o;
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] data = File.ReadAllBytes(file);
            if (imageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
            {
                var texture = new Texture2D(1, 1) { name = name };
                texture.LoadImage(data);
                // Every image loads as a Sprite, so Load<Texture2D> gives null here, while Unity
                // returns the texture.
                o = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else o = new TextAsset { bytes = data };
            o.name = name;
            return cache[file] = o;
        }

        public static Object Load(string path)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            return file == null ? null : LoadFile(file);
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object[] LoadAll(string path)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(LoadFile).ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path).OfType<T>().ToArray();

        /// <summary>
        /// Does nothing, and the cache keeps every loaded file, unlike Unity, which unloads assets
        /// nothing references.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public sealed class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        readonly HashSet<string> triggers = new HashSet<string>();
        /// <summary>The scene's animation: what a trigger shows.</summary>
        public Action<string> OnTrigger;

        public bool IsSet(string trigger) => triggers.Contains(trigger);

        public void SetTrigger(string name)
        {
            // A trigger stays set until ResetTrigger, whereas Unity clears it when a transition
            // consumes it.
            triggers.Add(name);
            OnTrigger?.Invoke(name);
        }

        public void ResetTrigger(string name) => triggers.Remove(name);
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Stamp", "TextArea", "CreatedColoringPage" };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }
}
