/*
 * Creates one GLFW window with an OpenGL 3.3 core context, makes that context current on the
 * calling thread and loads GL through it, then turns GLFW's native callbacks into engine events.
 * Each OnUpdate call polls events, which is when the bound callbacks fire and pass events to the
 * callback given through SetEventCallback, and then swaps buffers. Width and Height start from the
 * constructor arguments and follow later resizes.
 */
using System;
using Akytos.Events;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal class GlfwWindow : IWindow, IDisposable
    {
        /// <summary>
        /// Set once here; the constructor throws rather than leave it null.
        /// </summary>
        private readonly unsafe WindowHandle* window;
        /// <summary>
        /// Null until SetEventCallback runs, and every handler uses ?. on it, so events raised
        /// before then are dropped.
        /// </summary>
        private          OnEvent              eventCallback;

        /// <summary>
        /// The delegates are held in fields so they stay reachable while native GLFW keeps pointers
        /// to them; a delegate held only by a local could be garbage collected, and a later native
        /// call would then jump into freed code.
        /// </summary>
        private GlfwCallbacks.WindowSizeCallback windowSizeCallback;
        private GlfwCallbacks.KeyCallback        keyCallback;
        private GlfwCallbacks.CharCallback       charCallback;

        private GlfwCallbacks.MouseButtonCallback mouseButtonCallback;
        private GlfwCallbacks.ScrollCallback      scrollCallback;
        private GlfwCallbacks.CursorPosCallback   cursorPosCallback;
        private GlfwCallbacks.WindowCloseCallback windowCloseCallback;

        internal unsafe GlfwWindow(string title, uint width, uint height)
        {
            Title = title;
            Width = width;
            Height = height;
            var glfw = Glfw.GetApi();
            glfw.Init();
            glfw.WindowHint(WindowHintInt.ContextVersionMajor, 3);
            glfw.WindowHint(WindowHintInt.ContextVersionMinor, 3);
            glfw.WindowHint(WindowHintOpenGlProfile.OpenGlProfile, OpenGlProfile.Core);
            glfw.WindowHint(WindowHintBool.OpenGlForwardCompat, true);
            glfw.WindowHint(WindowHintBool.DoubleBuffer, true);

            // Width and height go to GLFW as int; the two nulls ask for a windowed mode window
            // that shares no context.
            window = glfw.CreateWindow((int)width, (int)height, title, null, null);
            if (window == null)
            {
                Debug.LogError("Initialization of GLFW window failed!");
                // Terminate before throwing so the library initialized above is not left running.
                glfw.Terminate();
                throw new GlfwException("Initialization of GLFW window failed!");
            }
            new OpenGLContext(window).Initialize();
            // GetProcAddress resolves GL functions through the current context, so this has to
            // come after the Initialize call above.
            var gl = GL.GetApi(glfw.GetProcAddress);
            gl.Viewport(0, 0, width, height);

            BindCallbacks();
        }

        public string Title
        {
            get;
            private set;
        }

        public uint Width
        {
            get;
            private set;
        }

        public uint Height
        {
            get;
            private set;
        }

        public float Time
        {
            // GLFW reports seconds since Init as a double, and the cast to float gives up some
            // precision.
            get => (float)Glfw.GetApi().GetTime();
        }

        public unsafe void* Handle => window;

        public unsafe void OnUpdate()
        {
            var glfw = Glfw.GetApi();
            // Poll first, because the callbacks bound below run inside this call on this thread.
            glfw.PollEvents();
            glfw.SwapBuffers(window);
        }

        void IWindow.SetEventCallback(OnEvent callback)
        {
            this.eventCallback = callback;
        }

        public void Dispose()
        {
            // GLFW's Terminate destroys every remaining window and its context, not only this one.
            Glfw.GetApi().Terminate();
        }

        private unsafe void BindCallbacks()
        {
            var glfw = Glfw.GetApi();
            
            windowSizeCallback = (handle, width, height) =>
            {
                // Convert.ToUInt32 throws OverflowException on a negative value; the new size is
                // stored before the event is raised so handlers read it.
                Width = Convert.ToUInt32(width);
                Height = Convert.ToUInt32(height);
                eventCallback?.Invoke(new WindowResizeEvent(width, height));
            };
            glfw.SetWindowSizeCallback(window, windowSizeCallback);
            
            keyCallback = (handle, key, code, action, mods) =>
            {
                // Press and Repeat both become KeyPressedEvent and differ only in the second
                // argument: 0 on the first press, 1 while a held key repeats.
                Event ev = action switch
                {
                    InputAction.Press   => new KeyPressedEvent(key, 0),
                    InputAction.Release => new KeyReleasedEvent(key),
                    InputAction.Repeat  => new KeyPressedEvent(key, 1),
                    _                   => null
                };
                eventCallback?.Invoke(ev);
            };
            glfw.SetKeyCallback(window, keyCallback);
            
            charCallback = (handle, codepoint) =>
            {
                eventCallback?.Invoke(new KeyTypedEvent((Key)codepoint));
            };
            glfw.SetCharCallback(window, charCallback);

            mouseButtonCallback = (handle, button, action, mods) =>
            {
                // Only press and release are mapped, and the GLFW button number is cast straight
                // to MouseButton.
                Event ev = action switch
                {
                    InputAction.Press   => new MouseButtonPressedEvent((MouseButton)button),
                    InputAction.Release => new MouseButtonReleasedEvent((MouseButton)button),
                    _                   => null
                };
                eventCallback?.Invoke(ev);
            };
            glfw.SetMouseButtonCallback(window, mouseButtonCallback);
            
            scrollCallback = (handle, x, y) =>
            {
                eventCallback?.Invoke(new MouseScrolledEvent((float)x, (float)y));
            };
            glfw.SetScrollCallback(window, scrollCallback);
            
            cursorPosCallback = (handle, x, y) =>
            {
                eventCallback?.Invoke(new MouseMovedEvent((float)x, (float)y));
            };
            glfw.SetCursorPosCallback(window, cursorPosCallback);
            
            windowCloseCallback = (handle) =>
            {
                eventCallback?.Invoke(new WindowCloseEvent());
            };
            glfw.SetWindowCloseCallback(window, windowCloseCallback);
        }
    }
}
