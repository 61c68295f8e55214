// Stand-in for the Silk.NET.GLFW package, which no registry here serves: the handle types and the
// exception that the engine uses, over Debian's libglfw3.
using System;

namespace Silk.NET.GLFW
{
    /// <summary>An opaque GLFWwindow, used only through pointers.</summary>
    public struct WindowHandle
    {
    }

    /// <summary>An opaque GLFWmonitor, used only through pointers.</summary>
    public struct Monitor
    {
    }

    /// <summary>An opaque GLFWcursor, used only through pointers.</summary>
    public struct Cursor
    {
    }

    /// <summary>GLFWvidmode, laid out as GLFW writes it.</summary>
    public struct VideoMode
    {
        public int Width;
        public int Height;
        public int RedBits;
        public int GreenBits;
        public int BlueBits;
        public int RefreshRate;
    }

    public class GlfwException : Exception
    {
        public GlfwException(string message) : base(message)
        {
        }
    }
}
