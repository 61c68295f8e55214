/*
 * Immutable RGBA color with float channels. It converts implicitly to Vector4 in R, G, B, A order.
 */
using System.Numerics;

namespace Akytos
{
    public struct Color
    {
        public float R { get; }
        public float G { get; }
        public float B { get; }
        public float A { get; }

        public Color(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(float rgba)
        {
            // Alpha is set too, so Color(0.5f) is a half-transparent grey.
            R = G = B = A = rgba;
        }

        public Color(Vector4 colorVector)
        {
            R = colorVector.X;
            G = colorVector.Y;
            B = colorVector.Z;
            A = colorVector.W;
        }

        public static implicit operator Vector4(Color color)
        {
            return new Vector4(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// Each preset builds a new value on every access. All presets are fully opaque.
        /// </summary>
        public static Color Blue => new(0.0f, 0.0f, 1.0f, 1.0f);
        public static Color LightBlue => new(0.678f, 0.847f, 0.902f, 1.0f);
        public static Color Green => new(0.0f, 1.0f, 0.0f, 1.0f);
        public static Color Red => new(1.0f, 0.0f, 0.0f, 1.0f);
        public static Color White => new(1.0f);
    }
}
