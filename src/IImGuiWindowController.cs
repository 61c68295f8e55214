/*
 * Binds ImGui to a GLFW window. The render and swap methods have the same shape as the
 * RenderWindow and SwapBuffers delegates.
 */
using Akytos.OpenGL;
using WindowHandle = Silk.NET.GLFW.WindowHandle;

namespace Akytos;

public interface IImGuiWindowController
{
    unsafe void Initialize(WindowHandle* window, bool installCallbacks, GlfwClientApi clientApi);
    void NewFrame();
    void RenderWindow(ImGuiNET.ImGuiViewportPtr viewport, nint renderArgs);
    void SwapBuffers(ImGuiNET.ImGuiViewportPtr viewport, nint renderArgs);
    void Shutdown();
}
