/*
 * Runs TestApplication against a real GLFW window on X and checks the run loop. The tests cover
 * timesteps and profile names, stopping on Close or on the window manager's close request, and
 * pausing layers while the window reports a zero size. They also check the order in which layers
 * and overlays update and receive events, and pushing and popping layers resolved by type from the
 * container. Close requests go straight to X through libX11 and glfwGetX11Window, and resizes go
 * through xdotool, so the tests need an X display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Akytos.Events;
using LightInject;
using Xunit;

namespace Akytos.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void RunUpdatesLayersWithTimestepsFillsProfilesAndDetachesOnClose()
        {
            var steps = new List<float>();
            bool detached = false;
            float windowTime = 0;
            var app = new TestApplication
            {
                Update = (layer, step) =>
                {
                    steps.Add(step);
                    windowTime = Application.Instance.Window.Time;
                    // Closing on the fifth update makes Run return with exactly five steps
                    // recorded, which the assertions below rely on.
                    if (steps.Count == 5) Application.Instance.Close();
                },
                Detach = _ => detached = true
            };

            app.Run();

            Assert.Equal(5, steps.Count);
            Assert.All(steps, step => Assert.True(step > 0));
            // Each step is the time since the previous frame, so together they make the window time.
            Assert.Equal(windowTime, steps.Sum(), 3);
            Assert.True(detached);
            Assert.Equal("Application", app.ProfileResult.Name);
            Assert.Equal("Layers Update", app.LayersProfileResult.Name);
            Assert.Equal("Window Update", app.WindowProfileResult.Name);
            // The application's profile spans the whole frame, so it can be no shorter than the
            // layers' part of it.
            Assert.True(app.ProfileResult.Time >= app.LayersProfileResult.Time);
        }

        [Fact]
        public unsafe void WindowCloseButtonStopsTheRun()
        {
            int frames = 0;
            var app = new TestApplication
            {
                Update = (layer, _) =>
                {
                    // The close request is sent from the second update; the window's close flag
                    // then ends the run on a later frame.
                    if (++frames == 2) RequestClose((IntPtr)Application.Instance.Window.Handle);
                }
            };

            app.Run();

            // At least the two frames that sent the request; more than 20 would mean the loop ran
            // on well after it.
            Assert.InRange(frames, 2, 20);
        }

        [Fact]
        public unsafe void AMinimizedWindowPausesTheLayersUntilItIsRestored()
        {
            int frames = 0;
            int framesWhileMinimized = -1;
            var app = new TestApplication
            {
                Update = (layer, _) =>
                {
                    // The third update only comes once the window is restored, and it ends the
                    // run.
                    if (++frames == 3) Application.Instance.Close();
                    if (frames != 2) return;
                    // GLFW reports a minimized window as a zero size, which X without a window
                    // manager never does, so the window's callback is handed that size directly.
                    var window = Application.Instance.Window;
                    // Read by reflection from the window's private eventCallback field and invoked
                    // with a 0 by 0 resize, as if GLFW had reported the minimize.
                    var callback = (Delegate)window.GetType()
                        .GetField("eventCallback", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                    callback.DynamicInvoke(new WindowResizeEvent(0, 0));
                    // The X window id is taken here, on the loop's thread, for xdotool to use
                    // later.
                    IntPtr id = glfwGetX11Window((IntPtr)window.Handle);
                    // Runs off the loop's thread because a paused loop calls no more hooks; after
                    // 300 ms the count shows that no update ran while minimized.
                    Task.Run(() =>
                    {
                        Thread.Sleep(300);
                        framesWhileMinimized = frames;
                        // A real resize to 300 by 200 gives a nonzero size, which unpauses the
                        // layers and lets update three close the run.
                        TestApplication.XdoTool($"windowsize {id} 300 200");
                        Thread.Sleep(3000);
                        // If no update came within three seconds, the run is closed anyway so that
                        // Run returns; the frame count assertion then fails.
                        if (frames == 2) Application.Instance.Close();
                    });
                }
            };

            app.Run();

            Assert.Equal(2, framesWhileMinimized);
            Assert.Equal(3, frames);
        }

        [Fact]
        public void LayersUpdateBeforeOverlaysAndEventsGoTopmostFirstUntilHandled()
        {
            var log = new List<string>();
            var app = new TestApplication
            {
                Attach = probe =>
                {
                    var application = Application.Instance;
                    // Overlays are pushed before the layer, yet the expected update order puts the
                    // layer ahead of both overlays, which keep their push order.
                    application.PushOverlay(new RecordingLayer("Overlay", log, handles: true));
                    application.PushOverlay(new RecordingLayer("Top", log));
                    application.PushLayer(new RecordingLayer("Layer", log));
                },
                Update = (layer, _) =>
                {
                    // Resizing on the first frame produces the WindowResize event whose path the
                    // log records.
                    if (layer.Frame == 0) TestApplication.ResizeWindow(300, 200);
                    if (layer.Frame == 5) Application.Instance.Close();
                },
                Event = (_, e) => log.Add("Probe " + e.EventType)
            };

            app.Run();

            // Each RecordingLayer logs OnUpdate only once, so the first three entries are one
            // frame's update order.
            Assert.Equal(new[] { "Layer OnUpdate", "Overlay OnUpdate", "Top OnUpdate" }, log.GetRange(0, 3));
            Assert.Contains("Top WindowResize", log);
            Assert.Contains("Overlay WindowResize", log);
            // Overlay marks the event handled, so neither the layer below it nor the probe layer
            // receives it.
            Assert.DoesNotContain("Layer WindowResize", log);
            Assert.DoesNotContain("Probe WindowResize", log);
            Assert.True(log.IndexOf("Top WindowResize") < log.IndexOf("Overlay WindowResize"));
        }

        [Fact]
        public void LayersArePushedAndPoppedByRegisteredType()
        {
            var log = new List<string>();
            var app = new TestApplication
            {
                Register = services => services.RegisterInstance(log).Register<TypedLayer>(),
                Attach = _ =>
                {
                    var application = Application.Instance;
                    application.PushOverlay<TypedLayer>();
                    application.PopOverlay<TypedLayer>();
                    application.PushLayer<TypedLayer>();
                },
                Update = (_, _) => Application.Instance.Close()
            };

            app.Run();

            // Push attaches and pop detaches; the layer pushed next then updates once before
            // Close, and shutdown detaches it.
            Assert.Equal(new[] { "Attach", "Detach", "Attach", "Update", "Detach" }, log);
        }

        /// <summary>
        /// Sends the window manager's close request (WM_DELETE_WINDOW), as a title bar's close button
        /// does.
        /// </summary>
        private static void RequestClose(IntPtr glfwWindow)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            IntPtr window = glfwGetX11Window(glfwWindow);
            // An XEvent is 24 longs. On a 64-bit system each XClientMessageEvent field fills one
            // 8-byte slot: type, serial, send_event, display, window, message_type, format, then
            // the data longs.
            var clientMessage = new long[24];
            clientMessage[0] = 33; // ClientMessage
            clientMessage[3] = (long)display;
            clientMessage[4] = (long)window;
            clientMessage[5] = (long)XInternAtom(display, "WM_PROTOCOLS", false);
            // Format 32 marks the data as longs, the first of which carries the WM_DELETE_WINDOW
            // atom.
            clientMessage[6] = 32;
            clientMessage[7] = (long)XInternAtom(display, "WM_DELETE_WINDOW", false);
            // An empty event mask with propagate false sends the event to the client that created
            // the window, which is GLFW.
            XSendEvent(display, window, false, IntPtr.Zero, clientMessage);
            // XCloseDisplay flushes the output buffer, which is what actually sends the queued
            // event.
            XCloseDisplay(display);
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate,
            IntPtr mask, long[] xEvent);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        /// <summary>
        /// Maps a GLFW window pointer to its X window id.
        /// </summary>
        [DllImport("libglfw.so.3")] private static extern IntPtr glfwGetX11Window(IntPtr window);

        /// <summary>
        /// Records its name with each update and event; with handles set, it marks every event it
        /// sees as handled.
        /// </summary>
        private class RecordingLayer : ILayer
        {
            private readonly List<string> log;
            private readonly bool handles;

            public RecordingLayer(string name, List<string> log, bool handles = false)
            {
                this.Name = name;
                this.log = log;
                this.handles = handles;
            }

            public string Name { get; }
            public void OnAttach() { }
            public void OnDetach() { }
            public void OnImGui() { }

            public void OnUpdate(Timestep step)
            {
                // Logged only on the first update, so per-frame calls don't fill the log.
                if (!this.log.Contains(this.Name + " OnUpdate")) this.log.Add(this.Name + " OnUpdate");
            }

            public void OnEvent(Event e)
            {
                this.log.Add(this.Name + " " + e.EventType);
                e.Handled = this.handles;
            }
        }

        /// <summary>
        /// Built by the container, which supplies the shared log; each lifecycle call appends its
        /// own entry.
        /// </summary>
        public class TypedLayer : ILayer
        {
            private readonly List<string> log;

            public TypedLayer(List<string> log)
            {
                this.log = log;
            }

            public string Name => "Typed";
            public void OnAttach() => this.log.Add("Attach");
            public void OnDetach() => this.log.Add("Detach");
            public void OnImGui() { }
            public void OnEvent(Event e) { }
            public void OnUpdate(Timestep step) => this.log.Add("Update");
        }
    }
}
