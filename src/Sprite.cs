/*
 * A named texture region with a draw mode, a material and a tiling factor.
 */
using System.Drawing;

namespace Akytos
{
    public class Sprite
    {
        private readonly Rectangle bounds;
        private float tilingFactor;

        internal Sprite(string name, Texture2D texture, Rectangle bounds)
        {
            Name = name;
            Texture = texture;
            this.bounds = bounds;
        }

        public string Name { get; set; }

        public Texture2D Texture { get; set; }

        public SpriteDrawMode DrawMode { get; set; }

        public Material Material { get; set; } = Material.None;

        public int Width => bounds.Width;
        
        public int Height => bounds.Height;

        internal Rectangle Bounds => bounds;

        public float TilingFactor
        {
            // The stored factor applies only in Tiled mode; every other mode reads 1. Setting it
            // in another mode still stores it for a later switch to Tiled.
            get => DrawMode == SpriteDrawMode.Tiled ? tilingFactor : 1f;
            set => tilingFactor = value;
        }
    }
}
