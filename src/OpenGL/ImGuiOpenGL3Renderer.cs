namespace Akytos.OpenGL;

public enum GlfwClientApi
{
    Unknown = 0,
    OpenGL = 1
}

/// <summary>
/// These delegates match the viewport render and swap signatures that IImGuiWindowController
/// exposes.
/// </summary>
public delegate void RenderWindow(ImGuiNET.ImGuiViewportPtr viewport, nint renderArgs);
public delegate void SwapBuffers(ImGuiNET.ImGuiViewportPtr viewport, nint renderArgs);
internal delegate void UserCallback(ImGuiNET.ImDrawListPtr listPtr, ImGuiNET.ImDrawCmdPtr cmdPtr);
