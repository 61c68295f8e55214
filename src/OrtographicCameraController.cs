/*
 * Owns an orthographic camera and keeps its projection matched to the window on resize events,
 * using the zoom level given at construction.
 */
using Akytos.Events;

namespace Akytos;

public class OrtographicCameraController {
   private readonly float zoomLevel;

   public OrtographicCameraController(float aspectRatio, float zoomLevel = 1.0f) {
      this.zoomLevel = zoomLevel;
      Camera = new OrtographicCamera(aspectRatio, zoomLevel);
   }

   public OrtographicCamera Camera { get; }

   public void OnEvent(Event e) {
      EventDispatcher eventDispatcher = new(e);
      eventDispatcher.Dispatch<WindowResizeEvent>(OnWindowResize);
   }

   private bool OnWindowResize(WindowResizeEvent e) {
      // A minimized window reports a zero size; the projection is kept until the restore's resize.
      if (e.Width == 0 || e.Height == 0) return false;
      // At 1600x900 and zoom 2 the ratio is about 1.78, which gives left -3.56, right 3.56, bottom
      // -2 and top 2.
      float aspectRatio = (float)e.Width / e.Height;
      this.Camera.SetProjectionMatrix(-aspectRatio * this.zoomLevel, aspectRatio * this.zoomLevel, -this.zoomLevel, this.zoomLevel);


      return false;
   }
}
