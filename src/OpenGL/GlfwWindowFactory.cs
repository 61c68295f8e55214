/*
 * Creates each requested window as a GLFW window, passing title and size through unchanged.
 */
namespace Akytos.OpenGL
{
    public class GlfwWindowFactory : IWindowFactory
    {
        public IWindow CreateWindow(string title, uint width, uint height)
        {
            return new GlfwWindow(title, width, height);
        }
    }
}
