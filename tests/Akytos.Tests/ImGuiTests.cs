using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using Akytos.Events;
using ImGuiNET;
using LightInject;
using Xunit;

namespace Akytos.Tests
{
    /// <summary>
    /// The ImGui overlay of an application run under Xvfb. Hooks only record values; every
    /// assertion runs after Run has returned, so a failure cannot leave an ImGui context alive.
    /// </summary>
    public class ImGuiTests
    {
        // Draws a fixed-size ImGui window at pos, in main-window coordinates.
        private static bool Window(string name, Vector2 pos, Vector2 size, bool button = false)
        {
            ImGui.SetNextWindowPos(ImGui.GetMainViewport().Pos + pos);
            ImGui.SetNextWindowSize(size);
            ImGui.Begin(name, ImGuiWindowFlags.NoCollapse);
            bool clicked = false;
            if (button) clicked = ImGui.Button("Probe button", new Vector2(-1, -1));
            else ImGui.Text("Hello from a layer");
            ImGui.End();
            return clicked;
        }

        private static unsafe void DisableIniFile() => ImGui.GetIO().NativePtr->IniFilename = null;

        [ImGuiFact]
        public void LayerWindowIsDrawnIntoTheFrame()
        {
            // Events are polled after ImGuiLayer.End and before the swap, so an event hook sees the
            // finished back buffer. (GL_FRONT reads back black on Mesa under Xvfb.)
            System.Drawing.Color? inside = null, outside = null;
            string error = null;
            var app = new TestApplication(imGuiEnabled: true) { MaxFrames = 8 };
            app.Attach = _ => DisableIniFile();
            app.ImGuiDraw = _ => Window("Drawn", new Vector2(40, 40), new Vector2(160, 120));
            app.Update = (layer, _) =>
            {
                var renderApi = layer.Services.GetInstance<IRenderApi>();
                renderApi.SetClearColor(new Color(1, 0, 1, 1));
                renderApi.Clear();
                // Two moves, so a motion event arrives wherever the pointer was.
                var o = ImGui.GetMainViewport().Pos;
                if (layer.Frame == 4)
                    error = TestApplication.XdoTool($"mousemove --sync {(int) o.X + 300} {(int) o.Y + 10} mousemove --sync {(int) o.X + 301} {(int) o.Y + 11}");
            };
            app.Event = (layer, e) =>
            {
                if (e is not MouseMovedEvent || layer.Frame < 5 || inside != null) return;
                inside = TestApplication.ReadPixel(150, 140);
                outside = TestApplication.ReadPixel(280, 200);
            };

            app.Run();

            Assert.Null(error);
            Assert.NotNull(inside);
            Assert.Equal((255, 0, 255), (outside.Value.R, outside.Value.G, outside.Value.B));
            // The default dark window background, nearly opaque over the magenta.
            var c = inside.Value;
            Assert.True(c.R < 80 && c.G < 80 && c.B < 80, $"inside was {c}");
        }

        [ImGuiFact]
        public void BlockEventsStopsClicksOverImGuiWindowsOnly()
        {
            var pressed = new List<int>();
            var buttonClicked = new List<int>();
            var errors = new List<string>();
            Vector2 origin = default;
            var app = new TestApplication(imGuiEnabled: true) { MaxFrames = 40 };
            app.Attach = layer =>
            {
                DisableIniFile();
                layer.Services.GetInstance<ImGuiLayer>().BlockEvents = true;
            };
            app.ImGuiDraw = layer =>
            {
                origin = ImGui.GetMainViewport().Pos;
                if (Window("Blocker", new Vector2(20, 20), new Vector2(150, 100), button: true))
                    buttonClicked.Add(layer.Frame);
            };
            app.Update = (layer, _) =>
            {
                string Click(float x, float y) =>
                    TestApplication.XdoTool($"mousemove --sync {(int) (origin.X + x)} {(int) (origin.Y + y)} click 1");
                if (layer.Frame == 10) errors.Add(Click(95, 80)); // over the ImGui window
                if (layer.Frame == 20) errors.Add(Click(280, 200)); // outside it
                if (layer.Frame == 30)
                {
                    layer.Services.GetInstance<ImGuiLayer>().BlockEvents = false;
                    errors.Add(Click(95, 80)); // over it again, now unblocked
                }
            };
            app.Event = (layer, e) =>
            {
                if (e is MouseButtonPressedEvent) pressed.Add(layer.Frame);
            };

            app.Run();

            Assert.All(errors, Assert.Null);
            // The first click reached ImGui (its button fired) but not the probe layer below.
            Assert.Contains(buttonClicked, f => f >= 10 && f < 20);
            Assert.DoesNotContain(pressed, f => f < 20);
            Assert.Contains(pressed, f => f >= 20 && f < 30);
            Assert.Contains(pressed, f => f >= 30);
            Assert.Contains(buttonClicked, f => f >= 30);
        }

        [ImGuiFact]
        public void WindowOutsideTheMainWindowGetsAPlatformWindow()
        {
            int viewports = 0;
            IntPtr handle = IntPtr.Zero;
            var app = new TestApplication(imGuiEnabled: true) { MaxFrames = 10 };
            app.Attach = _ => DisableIniFile();
            app.ImGuiDraw = _ => Window("Outside", new Vector2(400, 20), new Vector2(120, 80));
            app.Update = (layer, _) =>
            {
                if (layer.Frame < 2) return;
                var platformIo = ImGui.GetPlatformIO();
                viewports = platformIo.Viewports.Size;
                if (viewports > 1) handle = platformIo.Viewports[1].PlatformHandle;
            };

            app.Run();

            Assert.Equal(2, viewports);
            Assert.NotEqual(IntPtr.Zero, handle);
        }

        [ImGuiFact]
        public unsafe void ViewportWindowIsClearedEachFrame()
        {
            // A see-through window outside the main window: its viewport is cleared to black each
            // frame before the half-white rectangle is drawn, so its grey holds still; never
            // cleared it would pile up to 255. It is read at the next frame's start from the back
            // buffer, which Mesa keeps across the swap.
            var seen = new List<int>();
            var app = new TestApplication(imGuiEnabled: true) { MaxFrames = 12 };
            app.Attach = _ => DisableIniFile();
            app.ImGuiDraw = _ =>
            {
                ImGui.SetNextWindowPos(ImGui.GetMainViewport().Pos + new Vector2(400, 20));
                ImGui.SetNextWindowSize(new Vector2(120, 80));
                ImGui.Begin("Clear", ImGuiWindowFlags.NoDecoration | ImGuiWindowFlags.NoBackground);
                var p = ImGui.GetWindowPos();
                ImGui.GetWindowDrawList().AddRectFilled(p + new Vector2(10, 10), p + new Vector2(110, 70), 0x80FFFFFF);
                ImGui.End();
            };
            app.Update = (layer, _) =>
            {
                var platformIo = ImGui.GetPlatformIO();
                if (layer.Frame < 4 || platformIo.Viewports.Size < 2) return;
                var glfw = Silk.NET.GLFW.Glfw.GetApi();
                glfw.MakeContextCurrent((Silk.NET.GLFW.WindowHandle*) platformIo.Viewports[1].PlatformHandle);
                seen.Add(TestApplication.ReadPixel(60, 40).R);
                glfw.MakeContextCurrent((Silk.NET.GLFW.WindowHandle*) Application.Instance.Window.Handle);
            };

            app.Run();

            Assert.NotEmpty(seen);
            Assert.All(seen, r => Assert.Equal(seen[0], r));
            Assert.InRange(seen[0], 120, 200);
        }

        [ImGuiFact]
        public void KeysAndButtonsImGuiHasNoSlotForStillReachTheLayers()
        {
            // GLFW reports a key it cannot map (the mute key here) as -1, and X button 10 (the
            // last Xvfb has) as its button 5; ImGui keeps neither, and neither may stop the app.
            var seen = new List<string>();
            string error = null;
            var app = new TestApplication(imGuiEnabled: true) { MaxFrames = 20 };
            app.Attach = _ => DisableIniFile();
            app.Update = (layer, _) =>
            {
                if (layer.Frame == 3)
                    error = TestApplication.XdoTool("mousemove --sync 200 150 key XF86AudioMute click 10");
            };
            app.Event = (layer, e) =>
            {
                if (e is KeyPressedEvent k) seen.Add("key " + (int) k.KeyCode);
                if (e is MouseButtonPressedEvent b) seen.Add("button " + (int) b.MouseButton);
            };

            app.Run();

            Assert.Null(error);
            Assert.Equal(new[] { "key -1", "button 5" }, seen);
        }

        [ImGuiFact]
        public void DetachDestroysTheContextSoAnotherApplicationCanRun()
        {
            int drawn = 0;
            for (int run = 0; run < 2; run++)
            {
                var app = new TestApplication(imGuiEnabled: true) { MaxFrames = 3 };
                app.Attach = _ => DisableIniFile();
                app.ImGuiDraw = _ =>
                {
                    Window("Again", new Vector2(10, 10), new Vector2(100, 60));
                    drawn++;
                };

                var error = Record.Exception(app.Run);

                Assert.Null(error);
                Assert.Equal(IntPtr.Zero, ImGui.GetCurrentContext());
            }
            Assert.Equal(6, drawn);
        }
    }

    /// <summary>
    /// ImGui.NET 1.89.1 ships its native cimgui library for x64 only; elsewhere these tests are skipped.
    /// </summary>
    public sealed class ImGuiFactAttribute : FactAttribute
    {
        public ImGuiFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Skip = "ImGui.NET 1.89.1 ships no native cimgui library for " + RuntimeInformation.ProcessArchitecture;
        }
    }
}
