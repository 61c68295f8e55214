/*
 * Plain data components attached to entities: a name, sprite drawing settings and a 2D transform
 * that converts to a matrix.
 */
using System.Numerics;

using Akytos.Tools;

namespace Akytos
{
    public class NameComponent : IComponent
    {
        public NameComponent(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// Not initialized, so this starts false, unlike the other components here.
        /// </summary>
        public bool Enabled { get; set; }
    }

    public class SpriteRendererComponent : IComponent
    {
        /// <summary>
        /// Leaves Sprite null and keeps the default white color.
        /// </summary>
        public SpriteRendererComponent()
        {

        }

        public SpriteRendererComponent(Sprite sprite, Color color)
        {
            Sprite = sprite;
            Color = color;
        }

        public Sprite Sprite { get; set; }

        public Color Color { get; set; } = Color.White;

        /// <summary>
        /// Get-only, but the settings object itself is mutable, so flips and order are changed in
        /// place.
        /// </summary>
        public SpriteRenderSettings AdditionalSettings { get; } = new();

        public bool Enabled { get; set; } = true;
    }

    public class SpriteRenderSettings
    {
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        public int OrderInLayer { get; set; }
    }

    /// <summary>
    /// A component responsible for a transformation in 2 dimensions (position, rotation and scale)
    /// </summary>
    public class Transform2DComponent : IComponent
    {
        public Transform2DComponent()
        {
            Position = Vector3.Zero;
            Scale = Vector2.One;
            Rotation = 0.0f;
        }

        public Transform2DComponent(Vector3 position, Vector2 scale, float rotation)
        {
            Position = position;
            Scale = scale;
            Rotation = rotation;
        }

        /// <summary>
        /// Vector3 and Vector2 are structs, so the copy shares no state with the source.
        /// </summary>
        public Transform2DComponent(Transform2DComponent transform)
        {
            Position = transform.Position;
            Scale = transform.Scale;
            Rotation = transform.Rotation;
        }

        public Vector3 Position { get; set; }

        public Vector2 Scale { get; set; }

        public float Rotation { get; set; }

        public bool Enabled { get; set; } = true;

        public static implicit operator Matrix4x4(Transform2DComponent transform)
        {
            // With System.Numerics row vectors, a point is scaled, then rotated about Z (Rotation
            // goes through ToRadians first), then moved. Z scale is 1, so Position.Z passes
            // straight through to the translation.
            return Matrix4x4.CreateScale(new Vector3(transform.Scale.X, transform.Scale.Y, 1)) *
                   Matrix4x4.CreateRotationZ(transform.Rotation.ToRadians()) *
                   Matrix4x4.CreateTranslation(transform.Position);
        }
    }
}
