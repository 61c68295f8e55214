using System;
using Akytos.Events;
using LightInject;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;
using Xunit;

// Every test that opens a window shares the one GLFW instance of this process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Akytos.Tests
{
    /// <summary>
    /// An application as a game writes it: the probe layer is registered in RegisterServices and
    /// pushed by type in Initialize; the test's hooks act through it and close the application.
    /// </summary>
    public class TestApplication : Application
    {
        public TestApplication(bool imGuiEnabled = false, uint width = 320, uint height = 240)
            : base("Akytos.Tests", width, height)
        {
            ImGuiEnabled = imGuiEnabled;
        }

        public Action<IServiceRegistry> Register { get; set; }
        public Action<ProbeLayer> Attach { get; set; }
        public Action<ProbeLayer, Timestep> Update { get; set; }
        public Action<ProbeLayer, Event> Event { get; set; }
        public Action<ProbeLayer> ImGuiDraw { get; set; }
        public Action<ProbeLayer> Detach { get; set; }

        /// <summary>
        /// A run closes itself after this many frames, so a failing hook cannot hang the tests.
        /// </summary>
        public int MaxFrames { get; set; } = 600;

        protected override void RegisterServices(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.Register<ProbeLayer>();
            Register?.Invoke(serviceRegistry);
        }

        protected override void Initialize()
        {
            PushLayer<ProbeLayer>();
        }

        /// <summary>
        /// Sends real X input to the test display, e.g. "mousemove --sync 10 10" or "key a", and
        /// returns null on success, or what went wrong.
        /// </summary>
        public static string XdoTool(string arguments)
        {
            try
            {
                using var process = System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo("xdotool", arguments)
                        { UseShellExecute = false, RedirectStandardError = true });
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit(5000);
                return process.ExitCode == 0 ? null : $"xdotool {arguments}: {error}";
            }
            catch (Exception e)
            {
                return $"xdotool {arguments}: {e.Message}";
            }
        }

        /// <summary>
        /// Resizes the real window, so that GLFW reports the new size as it would for a user.
        /// </summary>
        public static unsafe void ResizeWindow(int width, int height)
        {
            Glfw.GetApi().SetWindowSize((WindowHandle*)Application.Instance.Window.Handle, width, height);
        }

        /// <summary>
        /// Reads one pixel of the bound frame buffer, with y counted from the top as in window
        /// coordinates.
        /// </summary>
        public static unsafe System.Drawing.Color ReadPixel(int x, int y)
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            int[] viewport = new int[4];
            gl.GetInteger(GetPName.Viewport, viewport);
            byte* pixel = stackalloc byte[4];
            gl.ReadPixels(x, viewport[3] - 1 - y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
            return System.Drawing.Color.FromArgb(pixel[3], pixel[0], pixel[1], pixel[2]);
        }
    }

    public class ProbeLayer : ILayer
    {
        public ProbeLayer(IServiceFactory services)
        {
            this.Services = services;
        }

        public IServiceFactory Services { get; }
        public int Frame { get; private set; }
        public string Name => "Probe";

        private static TestApplication App => (TestApplication)Application.Instance;

        public void OnAttach() => App.Attach?.Invoke(this);
        public void OnDetach() => App.Detach?.Invoke(this);
        public void OnImGui() => App.ImGuiDraw?.Invoke(this);
        public void OnEvent(Event e) => App.Event?.Invoke(this, e);

        public void OnUpdate(Timestep step)
        {
            App.Update?.Invoke(this, step);
            if (++this.Frame >= App.MaxFrames) App.Close();
        }
    }
}
