/*
 * Cuts sprites out of a 2D texture by pixel rectangle. A sprite given no name is named after the
 * texture plus a running number kept per texture. PixelsPerUnit, 32 by default, sets how many
 * texture pixels make one world unit when drawn.
 */
using System.Drawing;
using Akytos.Tools;

namespace Akytos;

public abstract class Texture2D : Texture {
   private int spriteCounter;
   public int PixelsPerUnit { get; set; } = 32;

   public Texture2D(string name) : base(name) { }

   public Sprite CreateSprite(int x, int y, int width, int height, string name = null) {
      return CreateSprite(new Rectangle(x, y, width, height), name);
   }

   public Sprite[] CreateSprites(int width, int height) {
      // Tiles must divide the texture exactly, or this logs an error and returns null. A 64x32
      // texture cut into 16x16 tiles gives 2 rows of 4 in row order, so index 5 starts at (16,
      // 16).
      if (Width % width != 0 || Height % height != 0) {
         Debug.LogError("Sprite bounds are not dividable by the provided width and height.");
         return null;
      }

      int rows = Height / height;
      int columns = Width / width;
      Sprite[] createdSprites = new Sprite[rows * columns];

      int currentSpriteIndex = 0;
      for (int y = 0; y < rows; y++)
         for (int x = 0; x < columns; x++) {
            createdSprites[currentSpriteIndex] = CreateSprite(x * width, y * height, width, height);
            ++currentSpriteIndex;
         }

      return createdSprites;
   }

   public Sprite CreateSprite(string name = null) {
      Rectangle bounds = new(0, 0, Width, Height);
      return CreateSprite(bounds, name);
   }

   public Sprite CreateSprite(Rectangle bounds, string name = null) {
      // Only unnamed sprites advance the counter, so a texture named hero gives hero_0 and then
      // hero_1.
      if (string.IsNullOrEmpty(name)) {
         name = $"{Name}_{spriteCounter}";
         ++spriteCounter;
      }

      return new Sprite(name, this, bounds);
   }
}
