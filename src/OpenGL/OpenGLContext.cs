/*
 * Wraps a GLFW window's GL context: Initialize makes it current on the calling thread, and
 * SwapBuffers presents that window's back buffer.
 */
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal class OpenGLContext : GraphicsContext
    {
        private readonly unsafe WindowHandle* window;

        public unsafe OpenGLContext(WindowHandle* window)
        {
            this.window = window;
        }

        public override unsafe void Initialize()
        {
            var glfw = Glfw.GetApi();
            glfw.MakeContextCurrent(window);
            // An interval of 0 swaps at once instead of waiting for the display refresh.
            glfw.SwapInterval(0);
        }

        public override unsafe void SwapBuffers()
        {
            Glfw.GetApi().SwapBuffers(window);
        }
    }
}
