/*
 * Registers the OpenGL and GLFW implementations with the LightInject container: one shared render
 * API, and new factories and ImGui controllers on each resolve.
 */
using Akytos;
using Akytos.OpenGL;
using LightInject;

namespace Akytos.OpenGL
{
    public class OpenGLCompositionRoot : ICompositionRoot
    {
        public void Compose(IServiceRegistry services)
        {
            services.RegisterSingleton<IRenderApi, OpenGLRenderApi>();
            services.Register<IWindowFactory, GlfwWindowFactory>();
            services.Register<IAssetFactory, OpenGLAssetFactory>();
            services.Register<IImGuiController, OpenGLImGuiController>();
            services.Register<IImGuiWindowController, GlfwImGuiController>();
            // Input is set up directly rather than through the container, as soon as Compose runs.
            Input.Initialize(new GlfwInputService());
        }
    }
}
