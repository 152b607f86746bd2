// Stand-ins for the engine's art assets: Texture, Texture2D, RenderTexture, Material, Mesh, Sprite
// and Font. They keep their sizes and settings and hold no pixels or vertices.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public abstract class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>A blank 8x8 texture (what an undecoded download or a missing asset gives).</summary>
        public Texture2D() : this(8, 8, TextureFormat.ARGB32, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Copies pixels from RenderTexture.active; nothing was drawn there, so it stays blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>The render target that ReadPixels reads from.</summary>
        public static RenderTexture active;

        private RenderTexture() : this(256, 256, 24)
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        /// <summary>The renderer whose own copy this is (made by Renderer.material), if any.</summary>
        internal Renderer owner;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Font : Object
    {
    }
}
