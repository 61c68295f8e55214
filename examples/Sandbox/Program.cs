/*
 * Runs the Sandbox example: a 1280 by 720 window with ImGui on, SandboxLayer registered in the
 * LightInject service registry, and that layer pushed when the application initializes.
 */
using Akytos;
using LightInject;

namespace Sandbox
{
    public class SandboxApplication : Application
    {
        public SandboxApplication() : base("Sandbox", 1280, 720)
        {
            ImGuiEnabled = true;
        }

        protected override void RegisterServices(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.Register<SandboxLayer>();
        }

        protected override void Initialize()
        {
            PushLayer<SandboxLayer>();
        }

        public static void Main()
        {
            new SandboxApplication().Run();
        }
    }
}
