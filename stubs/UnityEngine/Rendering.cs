// Stand-in for the engine: renderers, materials, sprites and textures (no drawing).
using System;

namespace UnityEngine
{
    [Serializable]
    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// No copy is made on read, unlike the engine, whose material instantiates a shared
        /// material for this renderer alone.
        /// </summary>
        public Material material { get; set; } = new Material();

        // No mesh here: a box at the position, sized by the world scale.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, transform.lossyScale); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        // World bounds of the sprite, scaled by lossyScale; rotation is ignored.
        public override Bounds bounds
        {
            get
            {
                Vector3 p = transform.position;
                if (sprite == null)
                {
                    return new Bounds(p, Vector3.zero);
                }
                Vector3 s = transform.lossyScale;
                Bounds b = sprite.bounds;
                Vector3 c = new Vector3(b.center.x * s.x, b.center.y * s.y, 0f);
                return new Bounds(p + c, new Vector3(b.size.x * s.x, b.size.y * s.y, 0f));
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is normalized (0..1) here and kept in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }

        // Local bounds in world units around the pivot.
        public Bounds bounds
        {
            get
            {
                float w = rect.width / pixelsPerUnit, h = rect.height / pixelsPerUnit;
                Vector3 c = new Vector3((0.5f - pivot.x / rect.width) * w, (0.5f - pivot.y / rect.height) * h, 0f);
                return new Bounds(c, new Vector3(w, h, 0f));
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
        {
        }

        // Pixels are row by row from the bottom-left.
        public void SetPixels(Color[] colors)
        {
            _pixels = (Color[])colors.Clone();
        }

        public Color GetPixel(int x, int y)
        {
            // The array is indexed directly: an x past width reads the next row, and a point
            // outside the array throws, where the engine clamps or repeats coordinates by
            // wrapMode.
            return _pixels[y * width + x];
        }

        public void Apply()
        {
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        /// <summary>
        /// Clamp is 0 here and the only member; in the engine Repeat is 0 and Clamp is 1, so a new
        /// texture's default wrapMode differs.
        /// </summary>
        Clamp
    }

    public enum SpriteAlignment
    {
        Center,
        TopLeft,
        TopCenter,
        TopRight,
        LeftCenter,
        RightCenter,
        BottomLeft,
        BottomCenter,
        BottomRight,
        Custom
    }
}
