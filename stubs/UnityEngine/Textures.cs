// Stand-in of the Unity engine: textures, sprites, materials and Graphics.Blit, holding sizes and pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }
    public enum RenderTextureFormat { Default = 7 }
    public enum RenderTextureReadWrite { Linear = 1 }

    public class Material : Object { }

    public class Texture : Object
    {
        internal Color32[] _pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    _pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            if (from is null) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int fx = sx + i, fy = sy + j, tx = destX + i, ty = destY + j;
                    if (fx < 0 || fy < 0 || fx >= from.width || fy >= from.height || tx < 0 || ty < 0 || tx >= width || ty >= height) continue;
                    _pixels[ty * width + tx] = from._pixels[fy * from.width + fx];
                }
        }

        /// <summary>
        /// Pixels live only in _pixels here, so this does nothing, where Unity's Apply uploads the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> _free = new List<RenderTexture>();

        RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var texture = _free.Find(t => t.width == width && t.height == height);
            if (texture is null) return new RenderTexture(width, height);
            _free.Remove(texture);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp) => _free.Add(temp);

        internal static void Clear()
        {
            _free.Clear();
            active = null;
        }
    }

    public class Sprite : Object
    {
        Vector2 _pivot;

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, _pivot = pivot };
    }

    public static class Graphics
    {
        /// <summary>
        /// The material is ignored and pixels are copied by nearest-neighbour scaling; Unity's Blit
        /// renders the source through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest._pixels[y * dest.width + x] = source._pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }
}
