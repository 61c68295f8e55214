/*
 * Low-level render commands: clear color, viewport, clear, setup and indexed drawing.
 */
using System.Numerics;
using Akytos.OpenGL;

namespace Akytos;

public interface IRenderApi
{
    void SetClearColor(Color color);
    void SetViewport(int x, int y, int width, int height);
    void Clear();
    void Init();
    void DrawIndexed(VertexArray vertexArray, int indexCount = 0);
}
