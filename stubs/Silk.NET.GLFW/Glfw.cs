// Stand-in for the Silk.NET.GLFW package, which no registry here serves: a thin P/Invoke binding over
// Debian's libglfw3 (libglfw.so.3, GLFW 3.3) with only the members that the engine calls, each one
// the real GLFW call.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Silk.NET.GLFW
{
    public unsafe class Glfw
    {
        /// <summary>
        /// Only this Linux library name is loaded, unlike Silk.NET.GLFW, which picks the GLFW
        /// library for the running platform, so this binding fails to load elsewhere.
        /// </summary>
        private const string Library = "libglfw.so.3";

        private static readonly Glfw Instance = new();

        /// <summary>
        /// GLFW hands back raw function pointers, so the delegates set per window and callback type are
        /// kept here: that keeps them alive and lets a Set...Callback return the delegate it replaces.
        /// </summary>
        private readonly Dictionary<(nint, Type), Delegate> callbacks = new();

        private Glfw()
        {
        }

        public static Glfw GetApi()
        {
            return Instance;
        }

        public bool Init() => glfwInit() != 0;

        public void Terminate()
        {
            glfwTerminate();
            callbacks.Clear();
        }

        public double GetTime() => glfwGetTime();

        public nint GetProcAddress(string name) => glfwGetProcAddress(name);

        public void WindowHint(WindowHintInt hint, int value) => glfwWindowHint((int)hint, value);

        public void WindowHint(WindowHintBool hint, bool value) => glfwWindowHint((int)hint, value ? 1 : 0);

        public void WindowHint(WindowHintOpenGlProfile hint, OpenGlProfile value) =>
            glfwWindowHint((int)hint, (int)value);

        public WindowHandle* CreateWindow(int width, int height, string title, Monitor* monitor, WindowHandle* share) =>
            glfwCreateWindow(width, height, title, monitor, share);

        public void DestroyWindow(WindowHandle* window)
        {
            glfwDestroyWindow(window);
            foreach (var key in new List<(nint, Type)>(callbacks.Keys))
            {
                if (key.Item1 == (nint)window) callbacks.Remove(key);
            }
        }

        public void MakeContextCurrent(WindowHandle* window) => glfwMakeContextCurrent(window);

        public WindowHandle* GetCurrentContext() => glfwGetCurrentContext();

        public void SwapInterval(int interval) => glfwSwapInterval(interval);

        public void SwapBuffers(WindowHandle* window) => glfwSwapBuffers(window);

        public void PollEvents() => glfwPollEvents();

        public int GetKey(WindowHandle* window, Keys key) => glfwGetKey(window, (int)key);

        public int GetMouseButton(WindowHandle* window, int button) => glfwGetMouseButton(window, button);

        public void GetCursorPos(WindowHandle* window, out double x, out double y) => glfwGetCursorPos(window, out x, out y);

        public void SetCursorPos(WindowHandle* window, double x, double y) => glfwSetCursorPos(window, x, y);

        public Cursor* CreateStandardCursor(CursorShape shape) => glfwCreateStandardCursor((int)shape);

        public void DestroyCursor(Cursor* cursor) => glfwDestroyCursor(cursor);

        public void SetCursor(WindowHandle* window, Cursor* cursor) => glfwSetCursor(window, cursor);

        public int GetInputMode(WindowHandle* window, CursorStateAttribute mode) => glfwGetInputMode(window, (int)mode);

        public void SetInputMode(WindowHandle* window, CursorStateAttribute mode, CursorModeValue value) =>
            glfwSetInputMode(window, (int)mode, (int)value);

        public void GetWindowPos(WindowHandle* window, out int x, out int y) => glfwGetWindowPos(window, out x, out y);

        public void SetWindowPos(WindowHandle* window, int x, int y) => glfwSetWindowPos(window, x, y);

        public void GetWindowSize(WindowHandle* window, out int width, out int height) =>
            glfwGetWindowSize(window, out width, out height);

        public void SetWindowSize(WindowHandle* window, int width, int height) => glfwSetWindowSize(window, width, height);

        public void GetFramebufferSize(WindowHandle* window, out int width, out int height) =>
            glfwGetFramebufferSize(window, out width, out height);

        public void SetWindowTitle(WindowHandle* window, string title) => glfwSetWindowTitle(window, title);

        public void FocusWindow(WindowHandle* window) => glfwFocusWindow(window);

        public void ShowWindow(WindowHandle* window) => glfwShowWindow(window);

        public int GetWindowAttrib(WindowHandle* window, WindowAttributeGetter attribute) =>
            glfwGetWindowAttrib(window, (int)attribute);

        public Monitor** GetMonitors(out int count) => glfwGetMonitors(out count);

        public void GetMonitorPos(Monitor* monitor, out int x, out int y) => glfwGetMonitorPos(monitor, out x, out y);

        public void GetMonitorWorkarea(Monitor* monitor, out int x, out int y, out int width, out int height) =>
            glfwGetMonitorWorkarea(monitor, out x, out y, out width, out height);

        public VideoMode* GetVideoMode(Monitor* monitor) => glfwGetVideoMode(monitor);

        public void GetMonitorContentScale(Monitor* monitor, out float xScale, out float yScale) =>
            glfwGetMonitorContentScale(monitor, out xScale, out yScale);

        public GlfwCallbacks.ErrorCallback SetErrorCallback(GlfwCallbacks.ErrorCallback callback) =>
            Swap(null, callback, (_, pointer) => glfwSetErrorCallback(pointer));

        public GlfwCallbacks.MonitorCallback SetMonitorCallback(GlfwCallbacks.MonitorCallback callback) =>
            Swap(null, callback, (_, pointer) => glfwSetMonitorCallback(pointer));

        public GlfwCallbacks.KeyCallback SetKeyCallback(WindowHandle* window, GlfwCallbacks.KeyCallback callback) =>
            Swap(window, callback, glfwSetKeyCallback);

        public GlfwCallbacks.CharCallback SetCharCallback(WindowHandle* window, GlfwCallbacks.CharCallback callback) =>
            Swap(window, callback, glfwSetCharCallback);

        public GlfwCallbacks.MouseButtonCallback SetMouseButtonCallback(WindowHandle* window,
            GlfwCallbacks.MouseButtonCallback callback) => Swap(window, callback, glfwSetMouseButtonCallback);

        public GlfwCallbacks.ScrollCallback SetScrollCallback(WindowHandle* window, GlfwCallbacks.ScrollCallback callback) =>
            Swap(window, callback, glfwSetScrollCallback);

        public GlfwCallbacks.CursorPosCallback SetCursorPosCallback(WindowHandle* window,
            GlfwCallbacks.CursorPosCallback callback) => Swap(window, callback, glfwSetCursorPosCallback);

        public GlfwCallbacks.WindowSizeCallback SetWindowSizeCallback(WindowHandle* window,
            GlfwCallbacks.WindowSizeCallback callback) => Swap(window, callback, glfwSetWindowSizeCallback);

        public GlfwCallbacks.WindowPosCallback SetWindowPosCallback(WindowHandle* window,
            GlfwCallbacks.WindowPosCallback callback) => Swap(window, callback, glfwSetWindowPosCallback);

        public GlfwCallbacks.WindowCloseCallback SetWindowCloseCallback(WindowHandle* window,
            GlfwCallbacks.WindowCloseCallback callback) => Swap(window, callback, glfwSetWindowCloseCallback);

        /// <summary>
        /// The pointer that the glfwSet...Callback function returns, GLFW's previous callback, is
        /// dropped. The previous delegate comes from this class's own map instead, so a callback
        /// installed by other native code comes back as null here.
        /// </summary>
        private T Swap<T>(WindowHandle* window, T callback, Func<nint, nint, nint> set) where T : Delegate
        {
            var key = ((nint)window, typeof(T));
            callbacks.TryGetValue(key, out var previous);
            if (callback == null)
                callbacks.Remove(key);
            else
                callbacks[key] = callback;

            set((nint)window, callback == null ? 0 : Marshal.GetFunctionPointerForDelegate(callback));
            return (T)previous;
        }

        [DllImport(Library)] private static extern int glfwInit();
        [DllImport(Library)] private static extern void glfwTerminate();
        [DllImport(Library)] private static extern double glfwGetTime();
        [DllImport(Library)] private static extern nint glfwGetProcAddress([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
        [DllImport(Library)] private static extern void glfwWindowHint(int hint, int value);
        [DllImport(Library)] private static extern WindowHandle* glfwCreateWindow(int width, int height,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string title, Monitor* monitor, WindowHandle* share);
        [DllImport(Library)] private static extern void glfwDestroyWindow(WindowHandle* window);
        [DllImport(Library)] private static extern void glfwMakeContextCurrent(WindowHandle* window);
        [DllImport(Library)] private static extern WindowHandle* glfwGetCurrentContext();
        [DllImport(Library)] private static extern void glfwSwapInterval(int interval);
        [DllImport(Library)] private static extern void glfwSwapBuffers(WindowHandle* window);
        [DllImport(Library)] private static extern void glfwPollEvents();
        [DllImport(Library)] private static extern int glfwGetKey(WindowHandle* window, int key);
        [DllImport(Library)] private static extern int glfwGetMouseButton(WindowHandle* window, int button);
        [DllImport(Library)] private static extern void glfwGetCursorPos(WindowHandle* window, out double x, out double y);
        [DllImport(Library)] private static extern void glfwSetCursorPos(WindowHandle* window, double x, double y);
        [DllImport(Library)] private static extern Cursor* glfwCreateStandardCursor(int shape);
        [DllImport(Library)] private static extern void glfwDestroyCursor(Cursor* cursor);
        [DllImport(Library)] private static extern void glfwSetCursor(WindowHandle* window, Cursor* cursor);
        [DllImport(Library)] private static extern int glfwGetInputMode(WindowHandle* window, int mode);
        [DllImport(Library)] private static extern void glfwSetInputMode(WindowHandle* window, int mode, int value);
        [DllImport(Library)] private static extern void glfwGetWindowPos(WindowHandle* window, out int x, out int y);
        [DllImport(Library)] private static extern void glfwSetWindowPos(WindowHandle* window, int x, int y);
        [DllImport(Library)] private static extern void glfwGetWindowSize(WindowHandle* window, out int width, out int height);
        [DllImport(Library)] private static extern void glfwSetWindowSize(WindowHandle* window, int width, int height);
        [DllImport(Library)] private static extern void glfwGetFramebufferSize(WindowHandle* window, out int width, out int height);
        [DllImport(Library)] private static extern void glfwSetWindowTitle(WindowHandle* window,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string title);
        [DllImport(Library)] private static extern void glfwFocusWindow(WindowHandle* window);
        [DllImport(Library)] private static extern void glfwShowWindow(WindowHandle* window);
        [DllImport(Library)] private static extern int glfwGetWindowAttrib(WindowHandle* window, int attribute);
        [DllImport(Library)] private static extern Monitor** glfwGetMonitors(out int count);
        [DllImport(Library)] private static extern void glfwGetMonitorPos(Monitor* monitor, out int x, out int y);
        [DllImport(Library)] private static extern void glfwGetMonitorWorkarea(Monitor* monitor, out int x, out int y,
            out int width, out int height);
        [DllImport(Library)] private static extern VideoMode* glfwGetVideoMode(Monitor* monitor);
        [DllImport(Library)] private static extern void glfwGetMonitorContentScale(Monitor* monitor, out float xScale,
            out float yScale);
        [DllImport(Library)] private static extern nint glfwSetErrorCallback(nint callback);
        [DllImport(Library)] private static extern nint glfwSetMonitorCallback(nint callback);
        [DllImport(Library)] private static extern nint glfwSetKeyCallback(nint window, nint callback);
        [DllImport(Library)] private static extern nint glfwSetCharCallback(nint window, nint callback);
        [DllImport(Library)] private static extern nint glfwSetMouseButtonCallback(nint window, nint callback);
        [DllImport(Library)] private static extern nint glfwSetScrollCallback(nint window, nint callback);
        [DllImport(Library)] private static extern nint glfwSetCursorPosCallback(nint window, nint callback);
        [DllImport(Library)] private static extern nint glfwSetWindowSizeCallback(nint window, nint callback);
        [DllImport(Library)] private static extern nint glfwSetWindowPosCallback(nint window, nint callback);
        [DllImport(Library)] private static extern nint glfwSetWindowCloseCallback(nint window, nint callback);
    }
}
