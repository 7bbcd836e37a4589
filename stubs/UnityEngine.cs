// Stand-in for the UnityEngine engine: plain values and objects that keep what is set on them;
// image decoding is handed on to StbImageSharp.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public struct RangeInt
    {
        public int start;
        public int length;

        public RangeInt(int start, int length)
        {
            this.start = start;
            this.length = length;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 one => new(1f, 1f);

        /// <summary>
        /// Only the float-first order is defined here, unlike Unity, which also has Vector2 *
        /// float.
        /// </summary>
        public static Vector2 operator *(float d, Vector2 v) => new(d * v.x, d * v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static Color white => new() { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public class RectTransform
    {
        public Vector3 localPosition;
    }

    public class Texture2D
    {
        public int width;
        public int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPEG and takes its size; false, size unchanged, when it can't.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data);
                // Only the decoded width and height are kept, unlike Unity's LoadImage, which also
                // loads the pixel data into the texture.
                tex.width = image.Width;
                tex.height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Sprite
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit;
        public string name;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }
}

namespace UnityEngine.UI
{
    public class Image
    {
        public Sprite sprite;
        public Color color;
        public bool enabled;
    }
}
