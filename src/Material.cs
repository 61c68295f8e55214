/*
 * Holds a surface color, white by default. None returns a new Material on every access.
 */
using System.Numerics;

namespace Akytos; 

public class Material {
   public static Material None { get => new(); }
   
   public Color Color { get; set; } = Color.White;
}
