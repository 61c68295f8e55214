/*
 * Declares the GLFW client API choice and the delegate shapes for passing managed callbacks to
 * ImGui. These cover per-viewport render and swap hooks, a draw-command user callback and platform
 * window hooks.
 */
namespace Akytos.OpenGL;

public enum GlfwClientApi
{
    /// <summary>
    /// Unknown is 0, so an uninitialized value of this enum reads as Unknown.
    /// </summary>
    Unknown = 0,
    OpenGL = 1
}

public delegate void RenderWindow(ImGuiNET.ImGuiViewportPtr viewport, nint renderArgs);
public delegate void SwapBuffers(ImGuiNET.ImGuiViewportPtr viewport, nint renderArgs);
internal delegate void UserCallback(ImGuiNET.ImDrawListPtr listPtr, ImGuiNET.ImDrawCmdPtr cmdPtr);

/// <summary>
/// Platform hooks GlfwImGuiController hands to ImGui's platform IO. Each matches the native
/// callback it stands for, with ImGuiViewportPtr passing as the viewport pointer.
/// </summary>
internal delegate void Platform_CreateWindow(ImGuiNET.ImGuiViewportPtr viewport);
internal delegate void Platform_DestroyWindow(ImGuiNET.ImGuiViewportPtr viewport);
internal delegate void Platform_ShowWindow(ImGuiNET.ImGuiViewportPtr viewport);
internal delegate void Platform_SetWindowPos(ImGuiNET.ImGuiViewportPtr viewport, System.Numerics.Vector2 pos);
/// <summary>
/// The position is written through outPos rather than returned, which is why this delegate is
/// unsafe.
/// </summary>
internal unsafe delegate void Platform_GetWindowPos(ImGuiNET.ImGuiViewportPtr viewport, System.Numerics.Vector2* outPos);
internal delegate void Platform_SetWindowSize(ImGuiNET.ImGuiViewportPtr viewport, System.Numerics.Vector2 size);
/// <summary>
/// Like the position getter, this writes through a pointer, so the callee fills outSize.
/// </summary>
internal unsafe delegate void Platform_GetWindowSize(ImGuiNET.ImGuiViewportPtr viewport, System.Numerics.Vector2* outSize);
internal delegate void Platform_SetWindowFocus(ImGuiNET.ImGuiViewportPtr viewport);
/// <summary>
/// Returns byte instead of bool, giving a fixed one-byte result where nonzero means true.
/// </summary>
internal delegate byte Platform_GetWindowFocus(ImGuiNET.ImGuiViewportPtr viewport);
internal delegate byte Platform_GetWindowMinimized(ImGuiNET.ImGuiViewportPtr viewport);
/// <summary>
/// The title comes as a pointer-sized value rather than a managed string.
/// </summary>
internal delegate void Platform_SetWindowTitle(ImGuiNET.ImGuiViewportPtr viewport, nint title);
