using System;
using System.Runtime.InteropServices;
using ImGuiNET;

namespace Akytos.OpenGL
{
    /// <summary>
    /// Exports of the cimgui library that ImGui.NET's ImGuiNative does not declare.
    /// </summary>
    internal static unsafe class CImGuiNative
    {
        [DllImport("cimgui", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ImGuiPlatformIO_Set_Platform_GetWindowPos(ImGuiPlatformIO* platform_io,
            IntPtr user_callback);

        [DllImport("cimgui", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ImGuiPlatformIO_Set_Platform_GetWindowSize(ImGuiPlatformIO* platform_io,
            IntPtr user_callback);
    }
}
