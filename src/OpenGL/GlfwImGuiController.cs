/*
 * Acts as the GLFW platform layer for ImGui: it turns GLFW window, mouse, keyboard and monitor
 * state into ImGui's IO and, when ImGui viewports are enabled, creates and drives extra GLFW
 * windows for them. Initialize must run once the ImGui context exists and before any frame; it
 * builds the key map and cursors, optionally chains input callbacks in front of the ones already
 * on the main window, and registers the viewport functions. NewFrame then runs at the start of
 * every frame, reading sizes, time and mouse state and consuming what the callbacks recorded in
 * between, such as latched button presses and the monitor-refresh flag. Each viewport's window and
 * bookkeeping are reached through a GCHandle stored in its PlatformUserData, and Shutdown puts the
 * saved callbacks back and destroys the cursors.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using ImGuiNET;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;
using Cursor = Silk.NET.GLFW.Cursor;
using Monitor = Silk.NET.GLFW.Monitor;
using TextureTarget = Silk.NET.OpenGL.TextureTarget;

namespace Akytos.OpenGL
{
    internal partial class GlfwImGuiController : IImGuiWindowController
    {
        /// <summary>
        /// Every delegate handed to GLFW or turned into a function pointer for ImGui is created
        /// once in the constructor and kept in a field, so it stays reachable, and is not
        /// collected, for as long as native code may call it.
        /// </summary>
        private readonly GlfwCallbacks.CharCallback charCallback;
        private readonly Platform_CreateWindow createWindow;
        private readonly Platform_DestroyWindow destroyWindow;
        private readonly Platform_GetWindowFocus getWindowFocus;
        private readonly Platform_GetWindowMinimized getWindowMinimized;
        private readonly Platform_GetWindowPos getWindowPos;
        private readonly Platform_GetWindowSize getWindowSize;
        private readonly Glfw glfw;
        private readonly GlfwCallbacks.KeyCallback keyCallback;
        private readonly GlfwCallbacks.MonitorCallback monitorCallback;
        private readonly GlfwCallbacks.MouseButtonCallback mouseButtonCallback;
        private readonly RenderWindow renderWindow;
        private readonly GlfwCallbacks.ScrollCallback scrollCallback;
        private readonly Platform_SetWindowFocus setWindowFocus;
        private readonly Platform_SetWindowPos setWindowPos;
        private readonly Platform_SetWindowSize setWindowSize;
        private readonly Platform_SetWindowTitle setWindowTitle;
        private readonly Platform_ShowWindow showWindow;
        private readonly SwapBuffers swapBuffers;
        private readonly GlfwCallbacks.WindowCloseCallback windowCloseCallback;
        private readonly GlfwCallbacks.WindowPosCallback windowPosCallback;
        private readonly GlfwCallbacks.WindowSizeCallback windowSizeCallback;
        /// <summary>
        /// Set at the end of Initialize; only the OpenGL value changes behaviour, enabling context
        /// sharing, making contexts current and swapping buffers.
        /// </summary>
        private GlfwClientApi clientApi;
        private GlfwCallbacks.CursorPosCallback cursorPositionCallback;
        private bool installCallbacks;
        /// <summary>
        /// True once Initialize has put this controller's callbacks on the main window, which tells
        /// Shutdown to put the saved ones back.
        /// </summary>
        private bool installedCallbacks;

        /// <summary>
        /// GLFW cursors indexed by ImGuiMouseCursor; an entry is null when GLFW could not create
        /// that shape.
        /// </summary>
        private unsafe Cursor*[] mouseCursors;
        /// <summary>
        /// Presses latched by MouseButtonCallback between frames, one slot per ImGui mouse button,
        /// read and cleared in UpdateMousePosAndButtons.
        /// </summary>
        private bool[] mouseJustPressed;
        /// <summary>
        /// Callbacks GLFW returned when this controller replaced them; input events are forwarded
        /// to them and Shutdown reinstalls them.
        /// </summary>
        private GlfwCallbacks.CharCallback prevUserCallbackChar;
        private GlfwCallbacks.CursorPosCallback prevUserCallbackCursorPos;
        private GlfwCallbacks.KeyCallback prevUserCallbackKey;
        private GlfwCallbacks.MonitorCallback prevUserCallbackMonitor;
        private GlfwCallbacks.MouseButtonCallback prevUserCallbackMouseButton;
        private GlfwCallbacks.ScrollCallback prevUserCallbackScroll;
        /// <summary>
        /// GLFW time at the previous NewFrame; 0 until the first frame.
        /// </summary>
        private double time;
        /// <summary>
        /// Raised by MonitorCallback and cleared by UpdateMonitors, so monitor changes are applied
        /// at the next NewFrame rather than inside the GLFW callback.
        /// </summary>
        private bool wantUpdateMonitors;
        /// <summary>
        /// The main window given to Initialize; it is never destroyed here.
        /// </summary>
        private unsafe WindowHandle* window;

        public unsafe GlfwImGuiController()
        {
            glfw = Glfw.GetApi();
            monitorCallback = MonitorCallback;
            charCallback = CharCallback;
            keyCallback = KeyCallback;
            cursorPositionCallback = CursorPositionCallback;
            scrollCallback = ScrollCallback;
            mouseButtonCallback = MouseButtonCallback;
            windowCloseCallback = WindowCloseCallback;
            windowPosCallback = WindowPosCallback;
            windowSizeCallback = WindowSizeCallback;
            createWindow = CreateWindow;
            destroyWindow = DestroyWindow;
            showWindow = ShowWindow;
            setWindowPos = SetWindowPos;
            setWindowFocus = SetWindowFocus;
            getWindowPos = GetWindowPos;
            setWindowSize = SetWindowSize;
            getWindowSize = GetWindowSize;
            getWindowFocus = GetWindowFocus;
            getWindowMinimized = GetWindowMinimized;
            setWindowTitle = SetWindowTitle;
            renderWindow = RenderWindow;
            swapBuffers = this.SwapBuffers;
        }

        public unsafe void Shutdown()
        {
            ShutdownPlatformInterface();
            if (installedCallbacks)
            {
                // Each saved callback is reinstalled in place of this controller's; where none was
                // saved the slot is cleared with null. The monitor callback is not reset.
                glfw.SetMouseButtonCallback(window, prevUserCallbackMouseButton);
                glfw.SetScrollCallback(window, prevUserCallbackScroll);
                glfw.SetCursorPosCallback(window, prevUserCallbackCursorPos);
                glfw.SetKeyCallback(window, prevUserCallbackKey);
                glfw.SetCharCallback(window, prevUserCallbackChar);
                installedCallbacks = false;
            }

            // mouseCursors is only allocated in Initialize, so Shutdown must not run before it.
            for (var i = 0; i < mouseCursors.Length; i++)
            {
                glfw.DestroyCursor(mouseCursors[i]);
                mouseCursors[i] = null;
            }

            // Resetting the client API switches off the OpenGL-only paths in CreateWindow,
            // RenderWindow and SwapBuffers.
            clientApi = GlfwClientApi.Unknown;
        }

        private static void ShutdownPlatformInterface()
        {
        }

        public unsafe void Initialize(WindowHandle* window, bool installCallbacks, GlfwClientApi clientApi)
        {
            // Sized to ImGui's button count, which also bounds the buttons MouseButtonCallback
            // latches and the buttons polled each frame.
            mouseJustPressed = new bool[(int) ImGuiMouseButton.COUNT];
            this.installCallbacks = installCallbacks;
            this.window = window;
            // Zero makes the first NewFrame use a fixed 1/60 second step.
            time = 0.0;


            var io = ImGui.GetIO();
            // These flags tell ImGui the backend can change the OS cursor, move the mouse and
            // create platform windows for viewports; viewports are still only wired up below when
            // ViewportsEnable is set in ConfigFlags.
            io.BackendFlags |= ImGuiBackendFlags.HasMouseCursors;
            io.BackendFlags |= ImGuiBackendFlags.HasSetMousePos;
            io.BackendFlags |= ImGuiBackendFlags.PlatformHasViewports;
            io.BackendFlags |= ImGuiBackendFlags.RendererHasViewports;

            io.Fonts.AddFontDefault();

            // KeyMap ties each ImGui navigation or shortcut key to the GLFW key code that
            // KeyCallback uses as its index into KeysDown, so ImGui finds Tab's state at
            // KeysDown[(int) Keys.Tab].
            io.KeyMap[(int) ImGuiKey.Tab] = (int) Keys.Tab;
            io.KeyMap[(int) ImGuiKey.LeftArrow] = (int) Keys.Left;
            io.KeyMap[(int) ImGuiKey.RightArrow] = (int) Keys.Right;
            io.KeyMap[(int) ImGuiKey.UpArrow] = (int) Keys.Up;
            io.KeyMap[(int) ImGuiKey.DownArrow] = (int) Keys.Down;
            io.KeyMap[(int) ImGuiKey.PageUp] = (int) Keys.PageUp;
            io.KeyMap[(int) ImGuiKey.PageDown] = (int) Keys.PageDown;
            io.KeyMap[(int) ImGuiKey.Home] = (int) Keys.Home;
            io.KeyMap[(int) ImGuiKey.End] = (int) Keys.End;
            io.KeyMap[(int) ImGuiKey.Insert] = (int) Keys.Insert;
            io.KeyMap[(int) ImGuiKey.Delete] = (int) Keys.Delete;
            io.KeyMap[(int) ImGuiKey.Backspace] = (int) Keys.Backspace;
            io.KeyMap[(int) ImGuiKey.Space] = (int) Keys.Space;
            io.KeyMap[(int) ImGuiKey.Enter] = (int) Keys.Enter;
            io.KeyMap[(int) ImGuiKey.Escape] = (int) Keys.Escape;
            io.KeyMap[(int) ImGuiKey.A] = (int) Keys.A;
            io.KeyMap[(int) ImGuiKey.C] = (int) Keys.C;
            io.KeyMap[(int) ImGuiKey.V] = (int) Keys.V;
            io.KeyMap[(int) ImGuiKey.X] = (int) Keys.X;
            io.KeyMap[(int) ImGuiKey.Y] = (int) Keys.Y;
            io.KeyMap[(int) ImGuiKey.Z] = (int) Keys.Z;

            // The error callback is taken out while cursors are created and restored afterwards,
            // so a shape GLFW cannot provide leaves a null entry without going through the error
            // callback.
            var oldCallback = glfw.SetErrorCallback(null);
            mouseCursors = new Cursor*[(int) ImGuiMouseCursor.COUNT];
            mouseCursors[(int) ImGuiMouseCursor.Arrow] =
                glfw.CreateStandardCursor(CursorShape.Arrow);
            mouseCursors[(int) ImGuiMouseCursor.TextInput] =
                glfw.CreateStandardCursor(CursorShape.IBeam);
            mouseCursors[(int) ImGuiMouseCursor.ResizeNS] =
                glfw.CreateStandardCursor(CursorShape.VResize);
            mouseCursors[(int) ImGuiMouseCursor.ResizeEW] =
                glfw.CreateStandardCursor(CursorShape.HResize);
            mouseCursors[(int) ImGuiMouseCursor.Hand] =
                glfw.CreateStandardCursor(CursorShape.Hand);
            // The all-direction, diagonal-resize and not-allowed cursors are created as plain
            // arrows.
            mouseCursors[(int) ImGuiMouseCursor.ResizeAll] =
                glfw.CreateStandardCursor(CursorShape.Arrow);
            mouseCursors[(int) ImGuiMouseCursor.ResizeNESW] =
                glfw.CreateStandardCursor(CursorShape.Arrow);
            mouseCursors[(int) ImGuiMouseCursor.ResizeNWSE] =
                glfw.CreateStandardCursor(CursorShape.Arrow);
            mouseCursors[(int) ImGuiMouseCursor.NotAllowed] =
                glfw.CreateStandardCursor(CursorShape.Arrow);
            glfw.SetErrorCallback(oldCallback);

            // Cleared first so that, when callbacks are not installed this time, callbacks saved
            // by an earlier Initialize are never forwarded to.
            prevUserCallbackMouseButton = null;
            prevUserCallbackScroll = null;
            prevUserCallbackCursorPos = null;
            prevUserCallbackKey = null;
            prevUserCallbackChar = null;
            prevUserCallbackMonitor = null;
            if (installCallbacks)
            {
                installedCallbacks = true;
                // Each setter returns the callback it replaces, which is kept for forwarding and
                // for Shutdown; only the main window is hooked here, viewport windows get their
                // callbacks in CreateWindow.
                prevUserCallbackMouseButton = glfw.SetMouseButtonCallback(this.window, mouseButtonCallback);
                prevUserCallbackScroll = glfw.SetScrollCallback(this.window, scrollCallback);
                prevUserCallbackCursorPos = glfw.SetCursorPosCallback(this.window, cursorPositionCallback);
                prevUserCallbackKey = glfw.SetKeyCallback(this.window, keyCallback);
                prevUserCallbackChar = glfw.SetCharCallback(this.window, charCallback);
                prevUserCallbackMonitor = glfw.SetMonitorCallback(monitorCallback);
            }

            // The monitor list is filled once now, and the monitor callback is installed whether
            // or not input callbacks were, so connecting or removing a monitor always schedules a
            // refresh.
            UpdateMonitors();
            glfw.SetMonitorCallback(monitorCallback);

            var mainViewport = ImGui.GetMainViewport();
            // The main viewport's handle is the main window, which lets the per-viewport loops in
            // NewFrame and FindViewportByPlatformHandle reach it.
            mainViewport.PlatformHandle = (IntPtr) this.window;
            // ViewportsEnable must already be set in ConfigFlags when Initialize runs; setting it
            // later leaves the platform functions unregistered.
            if ((io.ConfigFlags & ImGuiConfigFlags.ViewportsEnable) != 0)
            {
                InitPlatformInterface();
            }

            // CreateWindow reads this to decide on context sharing.
            this.clientApi = clientApi;
        }

        /// <summary>
        /// Feeds ImGui the display size, frame time and mouse state of the frame about to start.
        /// </summary>
        public unsafe void NewFrame()
        {
            var io = ImGui.GetIO();

            // The window size is in screen coordinates and the framebuffer size in pixels; their
            // ratio is the scale, for example an 800x600 window with a 1600x1200 framebuffer gives
            // (2, 2).
            glfw.GetWindowSize(window, out var width, out var height);
            glfw.GetFramebufferSize(window, out var displayWidth, out var displayHeight);
            io.DisplaySize = new Vector2(width, height);
            // Skipped while the window has no area, so the scale is never a division by zero.
            if (width > 0 && height > 0)
            {
                io.DisplayFramebufferScale = new Vector2((float) displayWidth / width, (float) displayHeight / height);
            }

            var currentTime = glfw.GetTime();
            // After the first frame the step is the real time between two NewFrame calls; on the
            // first, time is still 0 and 1/60 is used.
            io.DeltaTime = time > 0.0 ? (float) (currentTime - time) : 1.0f / 60.0f;
            time = currentTime;

            UpdateMousePosAndButtons();
            UpdateMouseCursor();

            if (wantUpdateMonitors)
            {
                UpdateMonitors();
            }
        }

        /// <summary>
        /// A button counts as down if it is held now or was pressed since the last frame. With
        /// viewports enabled the mouse position is in OS screen coordinates, and the position and
        /// held buttons are taken from whichever viewport window has focus.
        /// </summary>
        private unsafe void UpdateMousePosAndButtons()
        {
            var io = ImGui.GetIO();
            for (var i = 0; i < mouseJustPressed.Length; i++)
            {
                // A click whose press and release both fall between two frames leaves the button
                // up by the time it is polled, but the latch still reports it down for this frame,
                // and the latch is cleared for the next.
                io.MouseDown[i] = mouseJustPressed[i] || glfw.GetMouseButton(window, i) != 0;
                mouseJustPressed[i] = false;
            }

            // Stays at -float.MaxValue, ImGui's "no mouse", when no window has focus.
            io.MousePos = new Vector2(-float.MaxValue, -float.MaxValue);
            if ((io.ConfigFlags & ImGuiConfigFlags.ViewportsEnable) != 0)
            {
                var platformIo = ImGui.GetPlatformIO();
                // If several viewport windows report focus, the one latest in the list sets the
                // position.
                for (var i = 0; i < platformIo.Viewports.Size; i++)
                {
                    // PlatformHandle holds the GLFW window for each viewport: set in Initialize
                    // for the main one and in CreateWindow for the rest.
                    var windowHandle = (WindowHandle*) platformIo.Viewports[i].PlatformHandle;
                    if (glfw.GetWindowAttrib(windowHandle, WindowAttributeGetter.Focused) != 0)
                    {
                        glfw.GetCursorPos(windowHandle, out var mouseX, out var mouseY);
                        glfw.GetWindowPos(windowHandle, out var windowX, out var windowY);
                        // Window-relative cursor plus window position gives screen coordinates,
                        // for example a cursor at (10, 20) in a window at (100, 200) gives (110,
                        // 220).
                        io.MousePos = new Vector2((float) mouseX + windowX, (float) mouseY + windowY);
                        // GLFW keeps button state per window, so a button held over a viewport
                        // window is read from that window.
                        for (var button = 0; button < mouseJustPressed.Length; button++)
                        {
                            io.MouseDown[button] |= glfw.GetMouseButton(windowHandle, button) != 0;
                        }
                    }
                }
            }
            else if (glfw.GetWindowAttrib(window, WindowAttributeGetter.Focused) != 0)
            {
                // Without viewports the position stays relative to the main window's client area.
                glfw.GetCursorPos(window, out var mouseX, out var mouseY);
                io.MousePos = new Vector2((float) mouseX, (float) mouseY);
            }
        }

        private unsafe void UpdateMouseCursor()
        {
            var io = ImGui.GetIO();
            // Nothing is changed when the application forbids cursor changes or has disabled the
            // cursor on the main window, so a captured cursor is not made visible again.
            if ((io.ConfigFlags & ImGuiConfigFlags.NoMouseCursorChange) != 0
                || glfw.GetInputMode(window, CursorStateAttribute.Cursor) == (int) CursorModeValue.CursorDisabled)
            {
                return;
            }

            var imGuiCursor = ImGui.GetMouseCursor();

            var platformIo = ImGui.GetPlatformIO();

            // The cursor is applied to every viewport window, the main one included.
            for (var i = 0; i < platformIo.Viewports.Size; i++)
            {
                var windowHandle = (WindowHandle*) platformIo.Viewports[i].PlatformHandle;

                // Hidden when ImGui wants no cursor or draws its own in software.
                if (imGuiCursor == ImGuiMouseCursor.None || io.MouseDrawCursor)
                {
                    glfw.SetInputMode(windowHandle, CursorStateAttribute.Cursor, CursorModeValue.CursorHidden);
                }
                else
                {
                    // A null entry falls back to the arrow cursor.
                    glfw.SetCursor(windowHandle, mouseCursors[(int) imGuiCursor] != null
                        ? mouseCursors[(int) imGuiCursor]
                        : mouseCursors[(int) ImGuiMouseCursor.Arrow]);
                    glfw.SetInputMode(windowHandle, CursorStateAttribute.Cursor, CursorModeValue.CursorNormal);
                }
            }
        }

        /// <summary>
        /// Rebuilds ImGui's monitor list from GLFW. The list is allocated with ImGui's own allocator
        /// because ImGui frees it itself when the context is destroyed.
        /// </summary>
        private unsafe void UpdateMonitors()
        {
            var platformIo = ImGui.GetPlatformIO();
            var monitors = glfw.GetMonitors(out var monitorsCount);
            // One block holds every monitor's entry; with no monitors the loop does not run and
            // the list ends empty.
            var data = (ImGuiPlatformMonitor*) ImGui.MemAlloc((uint) (monitorsCount * sizeof(ImGuiPlatformMonitor)));
            for (var i = 0; i < monitorsCount; i++)
            {
                glfw.GetMonitorPos(monitors[i], out var x, out var y);
                // MainSize comes from the monitor's current video mode and WorkPos and WorkSize
                // from its work area, which excludes areas such as taskbars; only the horizontal
                // content scale becomes DpiScale.
                var videoMode = glfw.GetVideoMode(monitors[i]);
                glfw.GetMonitorWorkarea(monitors[i], out var workX, out var workY, out var workWidth,
                    out var workHeight);
                glfw.GetMonitorContentScale(monitors[i], out var xScale, out _);
                data[i] = new ImGuiPlatformMonitor
                {
                    MainPos = new Vector2(x, y),
                    MainSize = new Vector2(videoMode->Width, videoMode->Height),
                    WorkPos = new Vector2(workX, workY),
                    WorkSize = new Vector2(workWidth, workHeight),
                    DpiScale = xScale
                };
            }

            // ImGui.NET exposes the vector's fields as read-only, so they are written through
            // their addresses. The previous list is freed first.
            var vector = &platformIo.NativePtr->Monitors;
            ImGui.MemFree(vector->Data);
            *(int*) &vector->Size = monitorsCount;
            *(int*) &vector->Capacity = monitorsCount;
            *(IntPtr*) &vector->Data = (IntPtr) data;
            wantUpdateMonitors = false;
        }

        private unsafe void InitPlatformInterface()
        {
            var platformIo = ImGui.GetPlatformIO();
            // ImGui calls these pointers whenever it needs a viewport window created, moved,
            // resized, titled, rendered or swapped.
            platformIo.Platform_CreateWindow = Marshal.GetFunctionPointerForDelegate(createWindow);
            platformIo.Platform_DestroyWindow = Marshal.GetFunctionPointerForDelegate(destroyWindow);
            platformIo.Platform_ShowWindow = Marshal.GetFunctionPointerForDelegate(showWindow);
            platformIo.Platform_SetWindowPos = Marshal.GetFunctionPointerForDelegate(setWindowPos);
            platformIo.Platform_SetWindowSize = Marshal.GetFunctionPointerForDelegate(setWindowSize);
            platformIo.Platform_SetWindowFocus = Marshal.GetFunctionPointerForDelegate(setWindowFocus);
            platformIo.Platform_GetWindowFocus = Marshal.GetFunctionPointerForDelegate(getWindowFocus);
            platformIo.Platform_GetWindowMinimized = Marshal.GetFunctionPointerForDelegate(getWindowMinimized);
            platformIo.Platform_SetWindowTitle = Marshal.GetFunctionPointerForDelegate(setWindowTitle);
            platformIo.Platform_RenderWindow = Marshal.GetFunctionPointerForDelegate(renderWindow);
            platformIo.Platform_SwapBuffers = Marshal.GetFunctionPointerForDelegate(swapBuffers);
            // The position and size getters take an output pointer instead of returning a Vector2,
            // and are installed through the native setter helpers rather than through PlatformIO
            // properties.
            CImGuiNative.ImGuiPlatformIO_Set_Platform_GetWindowPos(platformIo.NativePtr,
                Marshal.GetFunctionPointerForDelegate(getWindowPos));
            CImGuiNative.ImGuiPlatformIO_Set_Platform_GetWindowSize(platformIo.NativePtr,
                Marshal.GetFunctionPointerForDelegate(getWindowSize));

            var mainViewport = ImGui.GetMainViewport();
            // The main window gets the same bookkeeping as viewport windows, but WindowOwned is
            // false so DestroyWindow never destroys it. An ignore frame of -1 suppresses move and
            // size events only while the frame count is still 0.
            var data = new ImGuiViewportDataGlfw
            {
                Window = window,
                WindowOwned = false,
                IgnoreWindowPosEventFrame = -1,
                IgnoreWindowSizeEventFrame = -1
            };
            // The GCHandle keeps the data reachable while ImGui holds only its IntPtr.
            mainViewport.PlatformUserData = GCHandle.ToIntPtr(GCHandle.Alloc(data));
            mainViewport.PlatformHandle = (IntPtr) window;
        }

        private unsafe void CreateWindow(ImGuiViewportPtr viewport)
        {
            var data = new ImGuiViewportDataGlfw();

            // The window starts hidden and unfocused so it appears only when ImGui calls
            // ShowWindow and does not take focus then; decoration and always-on-top follow the
            // viewport's flags. These hints stay set in GLFW for any window created later.
            glfw.WindowHint(WindowHintBool.Visible, false);
            glfw.WindowHint(WindowHintBool.Focused, false);
            glfw.WindowHint(WindowHintBool.FocusOnShow, false);
            glfw.WindowHint(WindowHintBool.Decorated, (viewport.Flags & ImGuiViewportFlags.NoDecoration) == 0);
            glfw.WindowHint(WindowHintBool.Floating, (viewport.Flags & ImGuiViewportFlags.TopMost) != 0);
            // With OpenGL the new context shares objects with the main window's, so textures and
            // buffers made there can be used when drawing this one.
            var shareWindow = clientApi == GlfwClientApi.OpenGL ? window : null;
            // The viewport's size sets the initial size, and the title is replaced once ImGui
            // calls SetWindowTitle.
            data.Window = glfw.CreateWindow((int) viewport.Size.X, (int) viewport.Size.Y, "No Title Yet", null,
                shareWindow);
            data.WindowOwned = true;
            viewport.PlatformHandle = (IntPtr) data.Window;
            data.IgnoreWindowPosEventFrame = -1;
            data.IgnoreWindowSizeEventFrame = -1;
            // The handle is freed again in DestroyWindow.
            viewport.PlatformUserData = GCHandle.ToIntPtr(GCHandle.Alloc(data));

            glfw.SetWindowPos(data.Window, (int) viewport.Pos.X, (int) viewport.Pos.Y);

            // No cursor-position callback is set, because the position is polled in NewFrame; key,
            // scroll and button events from this window are passed on to the saved callbacks as if
            // they came from the main window.
            glfw.SetMouseButtonCallback(data.Window, mouseButtonCallback);
            glfw.SetScrollCallback(data.Window, scrollCallback);
            glfw.SetKeyCallback(data.Window, keyCallback);
            glfw.SetCharCallback(data.Window, charCallback);
            glfw.SetWindowCloseCallback(data.Window, windowCloseCallback);
            glfw.SetWindowPosCallback(data.Window, windowPosCallback);
            glfw.SetWindowSizeCallback(data.Window, windowSizeCallback);
            // The new context is left current with a swap interval of 0, so swapping this window's
            // buffers does not wait for a vertical blank.
            if (clientApi == GlfwClientApi.OpenGL)
            {
                glfw.MakeContextCurrent(data.Window);
                glfw.SwapInterval(0);
            }
        }

        private unsafe void DestroyWindow(ImGuiViewportPtr viewport)
        {
            // Every viewport function returns early when PlatformUserData is zero, which is the
            // case after DestroyWindow or for a viewport never set up here.
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            // Only windows created in CreateWindow are destroyed; the main window is left to its
            // owner.
            if (data.WindowOwned)
            {
                glfw.DestroyWindow(data.Window);
            }

            data.Window = null;
            // The handle is freed and both pointers are zeroed, so later callbacks for this
            // viewport return early.
            GCHandle.FromIntPtr(viewport.PlatformUserData).Free();
            viewport.PlatformUserData = viewport.PlatformHandle = IntPtr.Zero;
        }

        private unsafe void ShowWindow(ImGuiViewportPtr viewport)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            glfw.ShowWindow(data.Window);
        }

        private unsafe void GetWindowPos(ImGuiViewportPtr viewport, Vector2* outPos)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            glfw.GetWindowPos(data.Window, out var x, out var y);
            *outPos = new Vector2(x, y);
        }

        private unsafe void SetWindowPos(ImGuiViewportPtr viewport, Vector2 pos)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            // Recording the frame makes WindowPosCallback ignore the move this call triggers: set
            // during frame 10, position events in frames 10 and 11 are ignored and from frame 12
            // on reported.
            data.IgnoreWindowPosEventFrame = ImGui.GetFrameCount();
            glfw.SetWindowPos(data.Window, (int) pos.X, (int) pos.Y);
        }

        private unsafe void GetWindowSize(ImGuiViewportPtr viewport, Vector2* outSize)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            glfw.GetWindowSize(data.Window, out var width, out var height);
            *outSize = new Vector2(width, height);
        }

        private unsafe void SetWindowSize(ImGuiViewportPtr viewport, Vector2 size)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            // Same frame stamp as SetWindowPos, for the size event this resize triggers.
            data.IgnoreWindowSizeEventFrame = ImGui.GetFrameCount();
            glfw.SetWindowSize(data.Window, (int) size.X, (int) size.Y);
        }

        private unsafe void SetWindowTitle(ImGuiViewportPtr viewport, IntPtr title)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            // The title is a zero-terminated byte string; its bytes are counted up to the zero and
            // decoded as ASCII, so each byte above 127 becomes '?'.
            var dataPointer = (byte*) title;
            var length = 0;
            while (dataPointer[length] != 0)
            {
                length++;
            }

            glfw.SetWindowTitle(data.Window, System.Text.Encoding.ASCII.GetString(dataPointer, length));
        }

        private unsafe void SetWindowFocus(ImGuiViewportPtr viewport)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            glfw.FocusWindow(data.Window);
        }

        private unsafe byte GetWindowFocus(ImGuiViewportPtr viewport)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return 0;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            // GLFW reports the attribute as 1 or 0, which becomes the byte ImGui reads as a bool.
            return Convert.ToByte(glfw.GetWindowAttrib(data.Window, WindowAttributeGetter.Focused));
        }

        private unsafe byte GetWindowMinimized(ImGuiViewportPtr viewport)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return 0;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            // Iconified is GLFW's term for minimized.
            return Convert.ToByte(glfw.GetWindowAttrib(data.Window, WindowAttributeGetter.Iconified));
        }

        public unsafe void RenderWindow(ImGuiViewportPtr viewport, IntPtr renderArgs)
        {
            if (viewport.PlatformUserData == IntPtr.Zero)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;

            // Making the window's context current lets the renderer draw ImGui's output for this
            // viewport into it; other client APIs do nothing here.
            if (clientApi == GlfwClientApi.OpenGL)
            {
                glfw.MakeContextCurrent(data.Window);
            }
        }

        public unsafe void SwapBuffers(ImGuiViewportPtr viewport, IntPtr renderArgs)
        {
            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;

            if (clientApi == GlfwClientApi.OpenGL)
            {
                glfw.MakeContextCurrent(data.Window);
                glfw.SwapBuffers(data.Window);
            }
        }

        private unsafe void MonitorCallback(Monitor* monitor, ConnectedState status)
        {
            wantUpdateMonitors = true;
        }

        private unsafe void CharCallback(WindowHandle* window, uint codePoint)
        {
            // Characters are forwarded to the saved callback only when they come from the main
            // window, but every window's characters go to ImGui.
            if (prevUserCallbackChar != null && this.window == window)
            {
                prevUserCallbackChar(this.window, codePoint);
            }

            var io = ImGui.GetIO();
            // The code point is cut to 16 bits, so one above 0xFFFF such as 0x1F600 arrives as
            // 0xF600.
            io.AddInputCharacter((ushort) codePoint);
        }

        private unsafe void KeyCallback(WindowHandle* window, Keys key, int scanCode, InputAction state,
            KeyModifiers mods)
        {
            // Key events from any window, viewport ones included, reach the saved callback under
            // the main window handle.
            prevUserCallbackKey?.Invoke(this.window, key, scanCode, state, mods);
            var io = ImGui.GetIO();
            // Repeat events leave KeysDown unchanged, so a held key stays down. A key GLFW cannot
            // map comes as Unknown (-1), which has no slot in KeysDown.
            if (state == InputAction.Press && key != Keys.Unknown)
            {
                io.KeysDown[(int) key] = true;
            }
            else if (state == InputAction.Release && key != Keys.Unknown)
            {
                io.KeysDown[(int) key] = false;
            }

            // Modifier flags are recomputed from KeysDown after every key event, so either the
            // left or the right key holds a modifier down.
            io.KeyCtrl = io.KeysDown[(int) Keys.ControlLeft] || io.KeysDown[(int) Keys.ControlRight];
            io.KeyShift = io.KeysDown[(int) Keys.ShiftLeft] || io.KeysDown[(int) Keys.ShiftRight];
            io.KeyAlt = io.KeysDown[(int) Keys.AltLeft] || io.KeysDown[(int) Keys.AltRight];
            io.KeySuper = io.KeysDown[(int) Keys.SuperLeft] || io.KeysDown[(int) Keys.SuperRight];
        }

        private unsafe void ScrollCallback(WindowHandle* window, double x, double y)
        {
            prevUserCallbackScroll?.Invoke(this.window, x, y);
            var io = ImGui.GetIO();
            // Added rather than assigned, so several scroll events in one frame sum.
            io.MouseWheelH += (float) x;
            io.MouseWheel += (float) y;
        }

        private unsafe void MouseButtonCallback(WindowHandle* window, Silk.NET.GLFW.MouseButton button, InputAction state,
            KeyModifiers modifiers)
        {
            prevUserCallbackMouseButton?.Invoke(this.window, button, state, modifiers);

            // Only presses are latched here. A press and release within the same frame still
            // leaves the flag set. GLFW's buttons past ImGui's five have no slot.
            if (state == InputAction.Press && (int) button < mouseJustPressed.Length)
            {
                mouseJustPressed[(int) button] = true;
            }
        }

        private unsafe void CursorPositionCallback(WindowHandle* window, double x, double y)
        {
            // The position itself is read in NewFrame, so this only forwards the event.
            if (prevUserCallbackCursorPos != null && this.window == window)
            {
                prevUserCallbackCursorPos(this.window, x, y);
            }
        }

        private unsafe void WindowCloseCallback(WindowHandle* window)
        {
            // A window ImGui has no viewport for yields a null pointer and is ignored; otherwise
            // ImGui is asked to close that viewport.
            var viewport = ImGui.FindViewportByPlatformHandle((IntPtr) window);
            if (viewport.NativePtr != null)
            {
                viewport.PlatformRequestClose = true;
            }
        }

        /// <summary>
        /// A move ImGui made itself through SetWindowPos is not reported back. GLFW may deliver
        /// that event a frame late, hence the one frame of slack. The same holds for sizes below.
        /// </summary>
        private unsafe void WindowPosCallback(WindowHandle* window, int x, int y)
        {
            var viewport = ImGui.FindViewportByPlatformHandle((IntPtr) window);
            if (viewport.NativePtr == null)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            if (ImGui.GetFrameCount() <= data.IgnoreWindowPosEventFrame + 1)
            {
                return;
            }

            // Tells ImGui the user moved the window so it takes up the new position.
            viewport.PlatformRequestMove = true;
        }

        private unsafe void WindowSizeCallback(WindowHandle* window, int width, int height)
        {
            var viewport = ImGui.FindViewportByPlatformHandle((IntPtr) window);
            if (viewport.NativePtr == null)
            {
                return;
            }

            var data = (ImGuiViewportDataGlfw) GCHandle.FromIntPtr(viewport.PlatformUserData).Target;
            if (ImGui.GetFrameCount() <= data.IgnoreWindowSizeEventFrame + 1)
            {
                return;
            }

            // Likewise for a resize made by the user.
            viewport.PlatformRequestResize = true;
        }

        #region Nested type: ImGuiViewportDataGlfw

        /// <summary>
        /// Per-viewport platform data. It is held by a GCHandle whose IntPtr is stored in
        /// PlatformUserData, and a class, so what SetWindowPos and SetWindowSize record is kept.
        /// </summary>
        private class ImGuiViewportDataGlfw
        {
            public unsafe WindowHandle* Window { get; set; }
            public bool WindowOwned { get; set; }
            /// <summary>
            /// Frame of the last ImGui-made move or resize, or -1 if none yet.
            /// </summary>
            public int IgnoreWindowPosEventFrame { get; set; }
            public int IgnoreWindowSizeEventFrame { get; set; }
        }

        #endregion
    }
}
