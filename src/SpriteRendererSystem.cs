using Akytos.Events;
using System.Collections.Generic;
using System.Linq;
using Akytos.Tools;
using Gambo.ECS;

namespace Akytos; 

/// <summary>
/// Draws every enabled sprite that has a transform, through the first orthographic camera found in
/// the registry.
/// </summary>
public class SpriteRendererSystem : SystemBase {

   private OrtographicCamera currentCamera;
   private readonly IRenderApi renderApi;
   private readonly IRenderer2D renderer;

   public SpriteRendererSystem(IRenderer2D renderer, IRenderApi renderApi) {
      this.renderApi = renderApi;
      this.renderer = renderer;
   }

   public override void OnEvent(Event e) {
      EventDispatcher eventDispatcher = new(e);
      eventDispatcher.Dispatch<WindowResizeEvent>(OnWindowResize);
   }

   /// <summary>
   /// Matches the cached camera's width-to-height ratio to the window, e.g. 1280x720 gives about
   /// 1.78. Before the first update the scene's camera is looked up here; with none, nothing changes.
   /// </summary>
   private bool OnWindowResize(WindowResizeEvent e) {
      // A minimized window reports a zero size; the projection is kept until the restore's resize.
      if (e.Width == 0 || e.Height == 0) return false;
      float aspectRatio = (float)e.Width / e.Height;
      this.currentCamera ??= Registry.GetComponentsOfType<OrtographicCameraComponent>().FirstOrDefault()?.Camera;
      this.currentCamera?.SetProjectionMatrix(aspectRatio);
      return false;
   }

   protected override void OnUpdate(Timestep step) {
      // Sorting
      IEnumerable<(SpriteRendererComponent sprite, Transform2DComponent transform2D)> entries = Registry.View<SpriteRendererComponent, Transform2DComponent>();
      // OrderBy is stable, so sprites with equal OrderInLayer keep registry order; lower values
      // are submitted first.
      entries = entries.OrderBy(v => v.sprite.AdditionalSettings.OrderInLayer);

      var cameraComponent = Registry.GetComponentsOfType<OrtographicCameraComponent>().FirstOrDefault();

      if (cameraComponent == null) {
         Debug.LogError("No camera found in scene! Scene will not render.");
         return;
      }
      // Cached here so that window resize events reach the camera the scene is drawn with.
      this.currentCamera = cameraComponent.Camera;

      renderApi.SetClearColor(cameraComponent.BackgroundColor);
      renderApi.Clear();

      renderer.BeginScene(this.currentCamera);
      foreach ((SpriteRendererComponent sprite, Transform2DComponent transform2D) entry in entries) {
         SpriteRendererComponent currentSprite = entry.sprite;
         Transform2DComponent transform = entry.transform2D;
         // Disabled sprites are still sorted but never submitted.
         if (!currentSprite.Enabled) continue;
         renderer.DrawSprite(currentSprite.Sprite, currentSprite.Color, transform, currentSprite.AdditionalSettings);
      }

      renderer.EndScene();
   }
}
