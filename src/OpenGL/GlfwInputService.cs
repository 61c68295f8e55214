/*
 * Answers input queries by polling GLFW on every call for the application's main window handle,
 * keeping no state and installing no callbacks, so results reflect the window's current state
 * rather than per-frame edges.
 */
using System.Numerics;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal class GlfwInputService : IInputService
    {
        public unsafe Vector2 MousePosition
        {
            get
            {
                var glfw = Glfw.GetApi();
                var window = Application.Instance.Window.Handle;
                glfw.GetCursorPos((WindowHandle*)window, out var x, out var y);
                return new Vector2((float) x, (float) y);
            }
        }

        public unsafe bool GetKeyPressed(Key key)
        {
            var glfw = Glfw.GetApi();
            var window = Application.Instance.Window.Handle;
            var result = glfw.GetKey((WindowHandle*)window, key);
            // A repeat result counts as held.
            return result == (int)InputAction.Press || result == (int)InputAction.Repeat;
        }

        public unsafe bool GetKeyReleased(Key key)
        {
            var glfw = Glfw.GetApi();
            var window = Application.Instance.Window.Handle;
            var result = glfw.GetKey((WindowHandle*)window, key);
            // True whenever the key is up, not just on the frame it was let go.
            return result == (int)InputAction.Release;
        }

        public unsafe bool GetMouseButton(MouseButton mouseButton)
        {
            var glfw = Glfw.GetApi();
            var window = Application.Instance.Window.Handle;
            // MouseButton's value is used directly as the GLFW button index.
            var result = glfw.GetMouseButton((WindowHandle*)window, (int) mouseButton);
            return result == (int)InputAction.Press;
        }
    }
}
