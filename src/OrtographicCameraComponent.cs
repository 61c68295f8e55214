/*
 * Pairs a camera with the color the sprite renderer clears the screen to before drawing, light
 * blue by default.
 */
using System.Numerics;

namespace Akytos; 

public class OrtographicCameraComponent {
   public OrtographicCameraComponent(OrtographicCamera camera) {
      this.Camera = camera;
   }

   public OrtographicCamera Camera { get; set; }

   public Color BackgroundColor { get; set; } = Color.LightBlue;
}
