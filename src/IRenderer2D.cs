/*
 * Sprite renderer with scene start and end calls taking a camera, plus render statistics that can
 * be reset.
 */
using System.Numerics;
using Akytos.OpenGL;

namespace Akytos;

public interface IRenderer2D
{
    RenderStatistics Statistics { get; }
    void BeginScene(ICamera camera);
    void EndScene();
    void DrawSprite(Sprite sprite, Color color, Transform2DComponent transform, SpriteRenderSettings additionalSettings);
    void ResetStats();
}
