/*
 * Sprite drawing modes; Simple, being first, is 0 and the default.
 */
namespace Akytos;

public enum SpriteDrawMode
{
    Simple,
    Tiled
}
