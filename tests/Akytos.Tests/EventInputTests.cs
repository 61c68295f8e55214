/*
 * Drives real pointer and keyboard input through xdotool on the test display. It checks that the
 * window turns this input into engine events with the right data and categories, and that
 * autorepeat shows up as repeated presses. It also checks that a resize reaches layers, a camera
 * controller and the GL viewport, and that Input polling sees held keys, buttons and the cursor.
 * The last test checks EventDispatcher on its own, with no window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Akytos.Events;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;
using Xunit;

namespace Akytos.Tests
{
    /// <summary>
    /// Real X input on the test display reaches the window at the screen's top-left corner.
    /// </summary>
    public class EventInputTests
    {
        [Fact]
        public void GlfwInputBecomesEngineEventsWithTheirDataAndCategories()
        {
            var events = new List<Event>();
            var app = new TestApplication
            {
                Update = (layer, _) =>
                {
                    // --sync waits until the pointer has moved, so the later clicks land at 100,
                    // 80.
                    if (layer.Frame == 1) TestApplication.XdoTool("mousemove --sync 100 80");
                    // click 1 is a left press and release, and click 4 is X's scroll-up button,
                    // giving one scroll with YOffset 1. key a gives a press, a typed character and
                    // a release.
                    if (layer.Frame == 3) TestApplication.XdoTool("click 1 click 4 key a");
                    // Waiting until frame 12 leaves frames for all of these events to be polled
                    // before the run ends.
                    if (layer.Frame == 12) Application.Instance.Close();
                },
                Event = (_, e) => events.Add(e)
            };

            app.Run();

            var moved = events.OfType<MouseMovedEvent>().Last();
            Assert.Equal(new Vector2(100, 80), new Vector2(moved.X, moved.Y));
            var pressed = events.OfType<MouseButtonPressedEvent>().Single();
            Assert.Equal(MouseButton.Left, pressed.MouseButton);
            Assert.True(pressed.IsInCategory(EventCategory.MouseButton) && pressed.IsInCategory(EventCategory.Input));
            Assert.Single(events.OfType<MouseButtonReleasedEvent>());
            var scrolled = events.OfType<MouseScrolledEvent>().Single();
            Assert.Equal(1, scrolled.YOffset);
            Assert.True(scrolled.IsInCategory(EventCategory.Mouse));
            var key = events.OfType<KeyPressedEvent>().Single();
            Assert.Equal(Keys.A, key.KeyCode);
            Assert.Equal(0, key.RepeatCount);
            Assert.True(key.IsInCategory(EventCategory.Keyboard) && !key.IsInCategory(EventCategory.Mouse));
            // The typed event carries the character's codepoint, 97 for 'a', cast to Keys, rather
            // than the key's code.
            Assert.Equal((Keys)'a', events.OfType<KeyTypedEvent>().Single().KeyCode);
            Assert.Equal(Keys.A, events.OfType<KeyReleasedEvent>().Single().KeyCode);
        }

        [Fact]
        public void HeldKeyRepeatsAsPressWithRepeatCount()
        {
            var presses = new List<KeyPressedEvent>();
            var app = new TestApplication
            {
                Update = (layer, _) =>
                {
                    // Holding b for a second lets X's autorepeat send more presses before the
                    // release.
                    if (layer.Frame == 1) TestApplication.XdoTool("mousemove --sync 10 10 keydown b sleep 1 keyup b");
                    if (layer.Frame == 4) Application.Instance.Close();
                },
                Event = (_, e) =>
                {
                    if (e is KeyPressedEvent pressed) presses.Add(pressed);
                }
            };

            app.Run();

            Assert.Equal(0, presses[0].RepeatCount);
            Assert.True(presses.Count > 1);
            // Every repeat reports RepeatCount 1, not a running count.
            Assert.All(presses.Skip(1), repeat => Assert.Equal(1, repeat.RepeatCount));
        }

        [Fact]
        public void ResizeReachesLayersCameraControllerAndViewport()
        {
            var resizes = new List<WindowResizeEvent>();
            // A 320 by 240 aspect, which is 4:3, so the projection changes once the window turns
            // square.
            var controller = new OrtographicCameraController(320f / 240f);
            var before = controller.Camera.ViewProjectionMatrix;
            int[] viewport = new int[4];
            var app = new TestApplication
            {
                Update = (layer, _) =>
                {
                    // 200 by 200 makes the aspect 1.
                    if (layer.Frame == 1) TestApplication.ResizeWindow(200, 200);
                    if (layer.Frame == 6)
                    {
                        // Read at frame 6, after the resize has been handled, so the viewport
                        // should span the new size.
                        GL.GetApi(Glfw.GetApi().GetProcAddress)
                            .GetInteger(GetPName.Viewport, viewport);
                        Application.Instance.Close();
                    }
                },
                Event = (_, e) =>
                {
                    // The controller sees every event, so it updates its camera from the
                    // WindowResize.
                    controller.OnEvent(e);
                    if (e is WindowResizeEvent resize) resizes.Add(resize);
                }
            };

            app.Run();

            var last = resizes.Last();
            Assert.Equal((200, 200), (last.Width, last.Height));
            Assert.True(last.IsInCategory(EventCategory.Application));
            Assert.Equal(new[] { 0, 0, 200, 200 }, viewport);
            // A square window makes the projection's x scale equal to its y scale.
            var after = controller.Camera.ViewProjectionMatrix;
            Assert.NotEqual(before.M11, after.M11);
            Assert.Equal(after.M22, after.M11, 5);
        }

        [Fact]
        public void InputPollsTheWindowsKeysButtonsAndCursor()
        {
            var states = new List<(bool pressed, bool released, bool button, Vector2 mouse)>();
            var app = new TestApplication
            {
                Update = (layer, _) =>
                {
                    // The key and button stay held until frame 4, so the frame 3 poll sees them
                    // down and the cursor at 40, 30.
                    if (layer.Frame == 1) TestApplication.XdoTool("mousemove --sync 40 30 keydown Left mousedown 1");
                    if (layer.Frame == 4) TestApplication.XdoTool("keyup Left mouseup 1");
                    if (layer.Frame is 3 or 6)
                    {
                        states.Add((Input.GetKeyPressed(Keys.Left), Input.GetKeyReleased(Keys.Left),
                            Input.GetMouseButton(Akytos.MouseButton.Left), Input.MousePosition));
                    }

                    if (layer.Frame == 6) Application.Instance.Close();
                }
            };

            app.Run();

            Assert.Equal((true, false, true, new Vector2(40, 30)), states[0]);
            // At frame 6 both are up; the cursor is not compared again.
            Assert.Equal((false, true, false), (states[1].pressed, states[1].released, states[1].button));
        }

        [Fact]
        public void DispatcherRunsOnlyTheHandlerOfTheEventsTypeAndStoresItsResult()
        {
            var e = new KeyPressedEvent(Keys.A, 0);
            var dispatcher = new EventDispatcher(e);

            // The type doesn't match, so Dispatch returns false without calling the handler, which
            // would throw.
            Assert.False(dispatcher.Dispatch<MouseMovedEvent>(_ => throw new System.InvalidOperationException()));
            // KeyPressedEvent derives from KeyEvent, so a handler for the base type runs, and its
            // true is stored in Handled.
            Assert.True(dispatcher.Dispatch<KeyEvent>(_ => true));
            Assert.True(e.Handled);
            // A later matching dispatch overwrites Handled with its own result, here false.
            Assert.True(dispatcher.Dispatch<KeyPressedEvent>(_ => false));
            Assert.False(e.Handled);
        }
    }
}
