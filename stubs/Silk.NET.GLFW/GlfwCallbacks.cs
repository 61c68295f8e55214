// Stand-in for the Silk.NET.GLFW package, which no registry here serves: the callback types that
// GLFW calls back through, with GLFW's C signatures.
using System.Runtime.InteropServices;

namespace Silk.NET.GLFW
{
    public static unsafe class GlfwCallbacks
    {
        /// <summary>
        /// The error code comes as a plain int here, whereas Silk.NET's ErrorCallback passes it as
        /// an ErrorCode enum.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ErrorCallback(int error, [MarshalAs(UnmanagedType.LPUTF8Str)] string description);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MonitorCallback(Monitor* monitor, ConnectedState state);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void KeyCallback(WindowHandle* window, Keys key, int scanCode, InputAction action,
            KeyModifiers mods);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CharCallback(WindowHandle* window, uint codepoint);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MouseButtonCallback(WindowHandle* window, MouseButton button, InputAction action,
            KeyModifiers mods);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ScrollCallback(WindowHandle* window, double offsetX, double offsetY);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CursorPosCallback(WindowHandle* window, double x, double y);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WindowSizeCallback(WindowHandle* window, int width, int height);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WindowPosCallback(WindowHandle* window, int x, int y);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WindowCloseCallback(WindowHandle* window);
    }
}
