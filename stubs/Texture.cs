// Stand-in for Unity's textures, sprites and animation clips: pixels kept as colours with row 0 at
// the bottom, PNG files read and written through StbImageSharp and StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEditor;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum SpriteAlignment
    {
        Custom = 9,
    }

    public class Texture2D : Object
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public TextureFormat format { get; }
        public bool isReadable { get; internal set; } = true;

        private void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[newWidth * newHeight];
        }

        // As in the engine, a texture whose import settings leave it unreadable keeps no pixels
        // that scripts may read.
        private void CheckReadable()
        {
            if (!isReadable)
            {
                throw new InvalidOperationException($"Texture '{name}' is not readable; make it readable in its import settings");
            }
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture2D.SetPixels: block is out of the texture");
            }
            for (int j = 0; j < blockHeight; j++)
            {
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * width + x, blockWidth);
            }
        }

        /// <summary>
        /// Empty because there is no GPU copy to upload to. Reads and writes act on the pixel array
        /// directly, unlike Unity, where SetPixel results reach the GPU only after Apply.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] GetRawTextureData()
        {
            CheckReadable();
            return pixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).Select(v => (byte)Math.Round(v * 255)).ToArray();
        }

        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(data[i * 4] / 255f, data[i * 4 + 1] / 255f, data[i * 4 + 2] / 255f, data[i * 4 + 3] / 255f);
            }
        }

        /// <summary>
        /// Unity returns false for data it cannot decode. This stub always returns true and leaves
        /// any decoding failure to the image library.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Resize(image.Width, image.Height);
            LoadRawTextureData(FlipRows(image.Data));
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(FlipRows(GetRawTextureData()), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        private byte[] FlipRows(byte[] data)
        {
            byte[] flipped = new byte[data.Length];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(data, y * width * 4, flipped, (height - 1 - y) * width * 4, width * 4);
            }
            return flipped;
        }

        /// <summary>
        /// maximumAtlasSize and makeNoLongerReadable are ignored. The atlas is never scaled down
        /// and isReadable stays as it was, whereas Unity shrinks textures to fit the size limit and
        /// can make the atlas unreadable.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            int atlasWidth = 1;
            while (atlasWidth < textures.Max(t => t.width) || atlasWidth * atlasWidth < textures.Sum(t => (t.width + padding) * (t.height + padding)))
            {
                atlasWidth *= 2;
            }
            Rect[] places = new Rect[textures.Length];
            int x = 0, y = 0, rowHeight = 0;
            foreach (int i in Enumerable.Range(0, textures.Length).OrderByDescending(i => textures[i].height))
            {
                if (x + textures[i].width > atlasWidth)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }
                places[i] = new Rect(x, y, textures[i].width, textures[i].height);
                x += textures[i].width + padding;
                rowHeight = Math.Max(rowHeight, textures[i].height);
            }
            int atlasHeight = 1;
            while (atlasHeight < y + rowHeight)
            {
                atlasHeight *= 2;
            }
            Resize(atlasWidth, atlasHeight);
            for (int i = 0; i < textures.Length; i++)
            {
                Rect place = places[i];
                SetPixels((int)place.x, (int)place.y, textures[i].width, textures[i].height, textures[i].pixels);
                places[i] = new Rect(place.x / atlasWidth, place.y / atlasHeight, place.width / atlasWidth, place.height / atlasHeight);
            }
            return places;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Vector2 pivot { get; internal set; }
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public string stringParameter;
    }

    public class AnimationClip : Object
    {
        internal bool loop;
        internal List<AnimationEvent> events = new List<AnimationEvent>();
        internal EditorCurveBinding[] bindings = new EditorCurveBinding[0];
        internal ObjectReferenceKeyframe[] keys = new ObjectReferenceKeyframe[0];

        public float frameRate { get; set; } = 60;
        public bool isLooping => loop;
        public float length => (keys.Length == 0 ? 0 : keys.Max(k => k.time)) + 1 / frameRate;
    }
}
