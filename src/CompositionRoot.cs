/*
 * Registers the engine services as LightInject singletons and pulls in the OpenGL registrations
 * from their own composition root.
 */
using LightInject;

namespace Akytos
{
    class CompositionRoot : ICompositionRoot
    {
        public void Compose(IServiceRegistry services)
        {
            services.RegisterSingleton<ImGuiLayer>();
            services.RegisterSingleton<IShaderLibrary, ShaderLibrary>();
            services.RegisterSingleton<ISceneManager, SceneManager>();
            services.RegisterSingleton<IRenderer2D, Renderer2D>();
            services.RegisterFrom<OpenGL.OpenGLCompositionRoot>();
        }
    }
}
