/*
 * Tests the 2D renderer end to end by running a TestApplication, drawing in a frame and reading
 * window pixels back with TestApplication.ReadPixel. RunScene is the core harness: Attach builds a
 * scene with a SpriteRendererSystem and a zoom-2 orthographic camera, Update resets renderer
 * statistics, updates the scene and asks a probe whether to close, and Detach ends the scene.
 * Draw, RunResized and RunOnce are narrower entry points built on it or on a bare TestApplication.
 * Values are captured into locals and compared by AssertPixels, which allows 8 per colour channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Runtime.CompilerServices;
using Akytos.Events;
using LightInject;
using Xunit;
using Pixel = System.Drawing.Color;

namespace Akytos.Tests;

// Scenes drawn in the layer's Update and read back before the swap; values are asserted after Run.
// In the 320x240 window the zoom-2 camera puts world (x, y) at pixel (160 + 60x, 120 - 60y).
public class RenderingTests
{
    /// <summary>
    /// Expected at probe points that no quad covers, such as the fifth point of the first test and
    /// the last two points of the camera test.
    /// </summary>
    private static readonly Pixel Background = Pixel.FromArgb(173, 216, 230); // Color.LightBlue

    // ---- Sprites ----

    [Theory]
    [InlineData("assets/quad.png")] // 32-bit with alpha
    [InlineData("assets/quad32.bmp")] // 32-bit RGB, no alpha
    [InlineData("assets/quad24.bmp")] // 24-bit, rows padded to 8 bytes
    public void TexturedSpriteShowsItsTexelsInPlace(string path)
    {
        // Each image is 2x2, red and lime over blue and yellow; at 1 pixel per unit, 2x2 units.
        Pixel[] seen = Draw((scene, assets, _) => AddSprite(scene, Load(assets, path, 1), -1, 0.5f),
            (-1.5f, 1), (-0.5f, 1), (-1.5f, 0), (-0.5f, 0), (0.5f, 0.5f));
        // The sprite centred at (-1, 0.5) spans x -2..0 and y -0.5..1.5, so (-1.5, 1) is the
        // top-left texel at pixel (70, 60), while (0.5, 0.5) lies to the right of the quad and
        // reads as background.
        AssertPixels(seen, Pixel.Red, Pixel.Lime, Pixel.Blue, Pixel.Yellow, Background);
    }

    [Fact]
    public void SpriteFrom24BitJpegReadsBackRedInEveryTexel()
    {
        // 6x4 RGB texels (18-byte rows) at 2 per unit: texel (i, j) at (-1.25 + i/2, 0.75 - j/2).
        var points = new (float, float)[24];
        // i % 6 is the column and i / 6 the row, so i = 7 gives (-0.75, 0.25); the 3x2-unit quad
        // is centred at the origin, putting every point at a texel centre.
        for (int i = 0; i < 24; i++) points[i] = (-1.25f + i % 6 * 0.5f, 0.75f - i / 6 * 0.5f);
        Pixel[] seen = Draw((scene, assets, _) => AddSprite(scene, Load(assets, "assets/red.jpg", 2), 0, 0), points);
        // The expected array is built from seen so that it has one entry per probe point, all red.
        AssertPixels(seen, Array.ConvertAll(seen, _ => Pixel.Red));
    }

    [Fact]
    public void UntexturedQuadShowsWhiteTimesItsColor()
    {
        // The tint (0.2, 0.4, 0.6) times 255 gives (51, 102, 153); the unit quad at (1, -1) spans
        // x 0.5..1.5, so (1.6, -1) falls just outside it.
        Pixel[] seen = Draw((scene, assets, _) => AddSprite(scene, Untextured(assets), 1, -1, new Color(0.2f, 0.4f, 0.6f, 1)),
            (1, -1), (1.6f, -1));
        AssertPixels(seen, Pixel.FromArgb(51, 102, 153), Background);
    }

    [Fact]
    public void FlipXMirrorsTheTextureColumns()
    {
        // Flipping on X swaps the two columns, so the top row reads lime then red and the bottom
        // row yellow then blue.
        Pixel[] seen = Draw((scene, assets, _) =>
                AddSprite(scene, Load(assets, "assets/quad.png", 1), 0, 0).AdditionalSettings.FlipX = true,
            (-0.5f, 0.5f), (0.5f, 0.5f), (-0.5f, -0.5f), (0.5f, -0.5f));
        AssertPixels(seen, Pixel.Lime, Pixel.Red, Pixel.Yellow, Pixel.Blue);
    }

    [Fact]
    public void HigherOrderInLayerWinsWhereQuadsOverlap()
    {
        // The red quad is created first, so only its order puts it above the blue one.
        Pixel[] seen = Draw((scene, assets, _) =>
            {
                // Red spans x -0.75..0.25 and blue spans -0.25..0.75; only (0, 0) lies in the
                // overlap, and the outer points each see a single quad.
                AddSprite(scene, Untextured(assets), -0.25f, 0, Color.Red).AdditionalSettings.OrderInLayer = 1;
                AddSprite(scene, Untextured(assets), 0.25f, 0, Color.Blue);
            },
            (-0.6f, 0), (0, 0), (0.6f, 0));
        AssertPixels(seen, Pixel.Red, Pixel.Red, Pixel.Blue);
    }

    [Fact]
    public void SetDataFillsEveryTexelOfALargerTexture()
    {
        Pixel[] seen = Draw((scene, assets, _) =>
            {
                Texture2D texture = assets.CreateTexture2D("lime", 2, 2);
                texture.PixelsPerUnit = 1;
                // Only one 4-byte value is passed for a 2x2 texture, yet the test expects all four
                // texels to read lime.
                texture.SetData(0xff00ff00, sizeof(uint));
                AddSprite(scene, texture.CreateSprite(), 0, 0);
            },
            (-0.5f, 0.5f), (0.5f, 0.5f), (-0.5f, -0.5f), (0.5f, -0.5f));
        AssertPixels(seen, Pixel.Lime, Pixel.Lime, Pixel.Lime, Pixel.Lime);
    }

    // ---- Statistics ----

    [Fact]
    public void StatisticsCountTheQuadsAndDrawCallsOfAFrame()
    {
        RenderStatistics stats = null;
        RunScene((scene, assets, _) =>
        {
            // Three enabled unit quads give 3 × 4 = 12 vertices and 3 × 6 = 18 indices in one draw
            // call.
            for (int i = 0; i < 3; i++) AddSprite(scene, Untextured(assets), i, 0);
            // The disabled sprite must add nothing to any of the counts.
            AddSprite(scene, Untextured(assets), 0, 1).Enabled = false;
        }, (layer, frame) =>
        {
            stats = layer.Services.GetInstance<IRenderer2D>().Statistics;
            // Stats are read on every frame; only the last read, made on frame 2, is asserted.
            return frame == 2; // the third frame, after ResetStats, counts the same
        });
        Assert.Equal((3, 1, 12, 18), (stats.QuadCount, stats.DrawCalls, stats.TotalVertexCount, stats.TotalIndexCount));
    }

    [Fact]
    public void BatchPastTenThousandQuadsTakesTwoDrawCallsAndShowsBoth()
    {
        RenderStatistics stats = null;
        Pixel[] seen = null;
        RunScene((scene, assets, _) =>
        {
            Sprite sprite = Untextured(assets);
            // Red is the first quad and blue the last, so each lands in a different batch; the
            // 9999 fillers at (10, 10) map to pixel (760, -480), off the window.
            AddSprite(scene, sprite, -1, 0, Color.Red);
            for (int i = 0; i < 9999; i++) AddSprite(scene, sprite, 10, 10);
            AddSprite(scene, sprite, 1, 0, Color.Blue);
        }, (layer, _) =>
        {
            stats = layer.Services.GetInstance<IRenderer2D>().Statistics;
            seen = Read((-1, 0), (1, 0));
            return true;
        });
        // 10001 quads in two draw calls means the renderer flushed part-way through and drew both
        // batches.
        Assert.Equal((10001, 2), (stats.QuadCount, stats.DrawCalls));
        AssertPixels(seen, Pixel.Red, Pixel.Blue);
    }

    [Fact]
    public void BatchPastThirtyOneTexturesFlushesAndShowsBoth()
    {
        RenderStatistics stats = null;
        Pixel[] seen = null;
        RunScene((scene, assets, _) =>
        {
            for (int i = 0; i < 40; i++)
            {
                // Each iteration creates a distinct 1x1 white texture, so the quads differ by
                // texture and are tinted only by their colour.
                Texture2D texture = assets.CreateTexture2D("white" + i, 1, 1);
                texture.SetData(0xffffffff, sizeof(uint));
                // Only the first quad (red, at -1) and the last (blue, at 1) land on the window;
                // the other 38 are placed at x = 10.
                AddSprite(scene, texture.CreateSprite(), i == 0 ? -1 : i == 39 ? 1 : 10, 0, i == 0 ? Color.Red : Color.Blue);
            }
        }, (layer, _) =>
        {
            stats = layer.Services.GetInstance<IRenderer2D>().Statistics;
            seen = Read((-1, 0), (1, 0));
            return true;
        });
        // Forty distinct textures in two draw calls show that one flush split the textures between
        // batches.
        Assert.Equal((40, 2), (stats.QuadCount, stats.DrawCalls));
        AssertPixels(seen, Pixel.Red, Pixel.Blue);
    }

    // ---- Camera ----

    [Fact]
    public void MovedAndRotatedCameraDrawsThroughTheInverseOfItsTransform()
    {
        // view = inverse(rotate 90, then move to (1, 0)): p -> rotate(p - (1, 0), -90), so (1, 0)
        // stays at the centre and (2, 0) goes to (0, -1), below it.
        Pixel[] seen = Draw((scene, assets, camera) =>
            {
                camera.Position = new Vector3(1, 0, 0);
                camera.Rotation = 90;
                AddSprite(scene, Untextured(assets), 1, 0, Color.Red);
                AddSprite(scene, Untextured(assets), 2, 0, Color.Blue);
            },
            (0, 0), (0, -1), (0, 1), (1, 0));
        AssertPixels(seen, Pixel.Red, Pixel.Blue, Background, Background);
    }

    [Fact]
    public void UnitQuadStaysSquareAfterTheWindowIsResized()
    {
        int width = 0, height = 0;
        RunResized((scene, assets, _) => AddSprite(scene, Untextured(assets), 0, 0, Color.Red), null, () =>
        {
            // 400x200 now: count red pixels along the centre row and column.
            for (int x = 0; x < 400; x++) width += TestApplication.ReadPixel(x, 100).ToArgb() == Pixel.Red.ToArgb() ? 1 : 0;
            for (int y = 0; y < 200; y++) height += TestApplication.ReadPixel(200, y).ToArgb() == Pixel.Red.ToArgb() ? 1 : 0;
        });
        // Zoom 2 shows 4 units over 200 pixels, so one unit is 50 pixels; the ±1 allows for how
        // edge pixels are rasterised.
        Assert.InRange(height, 49, 51); // zoom 2 over 200 pixels: 50 per unit
        // Width must match height, so the quad is not stretched by the wider window.
        Assert.InRange(width, height - 1, height + 1);
    }

    [Fact]
    public void CameraControllerTakesTheAspectOfAResizedWindow()
    {
        // The controller starts at the 320x240 aspect ratio with zoom 2 and is fed the resize
        // event through RunResized's onEvent.
        var controller = new OrtographicCameraController(320f / 240f, 2);
        Matrix4x4 before = controller.Camera.ViewProjectionMatrix;
        RunResized((_, _, _) => { }, controller.OnEvent, () => { });
        Matrix4x4 after = controller.Camera.ViewProjectionMatrix;
        // In an orthographic projection M11 is 1 / (aspect × zoom) and M22 is 1 / zoom, so their
        // ratio cancels the zoom and leaves the aspect.
        Assert.Equal(320f / 240f, before.M22 / before.M11, 4);
        Assert.Equal(2f, after.M22 / after.M11, 4); // 400 / 200
        Assert.Equal(0.5f, after.M22, 4); // 1 / zoom
    }

    [Fact]
    public void ResizeBeforeTheSpriteSystemsFirstUpdateReachesTheCameraOrNothing()
    {
        // The camera is created outside any run so that its matrix can be read after the
        // application has closed.
        var camera = new OrtographicCamera(320f / 240f, 2);
        Exception thrown = null;
        RunOnce(layer =>
        {
            var scenes = layer.Services.GetInstance<ISceneManager>();
            Scene empty = scenes.CreateScene("No camera"), scene = scenes.CreateScene("Camera");
            empty.AddSystem<SpriteRendererSystem>();
            scene.AddSystem<SpriteRendererSystem>();
            scene.CreateGameObject("Camera").AddComponent<OrtographicCameraComponent>(camera);
            var resize = new WindowResizeEvent(400, 200);
            // Both resize events arrive before either scene has had Begin or OnUpdate; the scene
            // without a camera must ignore the event without throwing.
            thrown = Record.Exception(() => { empty.OnEvent(resize); scene.OnEvent(resize); });
        });
        Assert.Null(thrown);
        // The camera component must still pass the 400x200 aspect ratio of 2 on to the camera.
        Assert.Equal(2f, camera.ViewProjectionMatrix.M22 / camera.ViewProjectionMatrix.M11, 4);
    }

    // ---- Shaders ----

    [Fact]
    public void ShaderLibraryLoadsByFileNameAndRejectsADuplicate()
    {
        IShader loaded = null, got = null;
        Exception duplicate = null;
        RunOnce(layer =>
        {
            var library = layer.Services.GetInstance<IShaderLibrary>();
            loaded = library.Load("assets/shaders/Shader.glsl");
            got = library.Get("Shader");
            // Adding the same shader again reuses its name, which the library rejects with an
            // ArgumentException.
            duplicate = Record.Exception(() => library.Add(loaded));
        });
        // The name comes from the file name without its directory or extension.
        Assert.Equal("Shader", loaded.Name);
        Assert.Same(loaded, got);
        Assert.IsType<ArgumentException>(duplicate);
    }

    [Fact]
    public void ShaderCompileErrorIsLoggedInsteadOfThrown()
    {
        var log = new StringWriter();
        Exception thrown = null;
        // Console.Out is saved so that the finally block can restore it even if Load throws, so
        // later output does not go to the StringWriter.
        TextWriter console = Console.Out;
        RunOnce(layer =>
        {
            Console.SetOut(log);
            try { thrown = Record.Exception(() => layer.Services.GetInstance<IShaderLibrary>().Load("assets/shaders/Broken.glsl")); }
            finally { Console.SetOut(console); }
        });
        Assert.Null(thrown);
        // The log must contain both an error-level marker and the shader's name with the failure.
        Assert.Contains(":ERROR]", log.ToString());
        Assert.Contains("Broken failed to compile", log.ToString());
    }

    // ---- Frame buffers ----

    [Fact]
    public void FrameBufferTakesTheClearWhileBoundAndUnbindReturnsToTheWindow()
    {
        Pixel[] seen = new Pixel[2];
        uint attachment = 0;
        RunOnce(layer =>
        {
            // Clearing the window red first gives Unbind a value to return to.
            ClearTo(layer, Color.Red);
            FrameBuffer buffer = CreateFrameBuffer(layer);
            attachment = buffer.ColorAttachmentRendererID;
            buffer.Bind();
            ClearTo(layer, Color.Green);
            // (63, 31) is the last pixel of the 64x32 buffer, so this read comes from the bound
            // frame buffer; the engine's green is expected to read as full lime.
            seen[0] = TestApplication.ReadPixel(63, 31);
            buffer.Unbind();
            // After Unbind the window centre must still show the red clear, untouched by the green
            // clear.
            seen[1] = TestApplication.ReadPixel(160, 120);
        });
        // A zero renderer ID would mean the colour attachment was never created.
        Assert.NotEqual(0u, attachment);
        AssertPixels(seen, Pixel.Lime, Pixel.Red);
    }

    [Fact]
    public void ResizedFrameBufferHasTheNewSpecificationAndStorage()
    {
        FrameBufferSpecification spec = null;
        Pixel[] seen = new Pixel[1];
        RunOnce(layer =>
        {
            FrameBuffer buffer = CreateFrameBuffer(layer);
            buffer.Resize(128, 64);
            spec = buffer.Specification;
            buffer.Bind();
            ClearTo(layer, Color.Blue);
            // Pixel (127, 63) lies beyond the old 64x32 storage, so blue there shows that the
            // storage itself was reallocated.
            seen[0] = TestApplication.ReadPixel(127, 63); // outside the old 64x32
            buffer.Unbind();
        });
        Assert.Equal((128u, 64u), (spec.Width, spec.Height));
        AssertPixels(seen, Pixel.Blue);
    }

    // ---- Vertex arrays and finalizers ----

    [Fact]
    public unsafe void SecondVertexBufferTakesTheNextLocationAndKeepsItsIntegers()
    {
        Pixel[] seen = new Pixel[1];
        RunOnce(layer =>
        {
            var assets = layer.Services.GetInstance<IAssetFactory>();
            VertexArray array = assets.CreateVertexArray();
            // Corners in clip space from x -1 to 0 cover the left half of the window, so pixel
            // (80, 120) is inside.
            float[] corners = { -1, -1, 0, -1, 0, 1, -1, 1 }; // the window's left half
            array.AddVertexBuffer(assets.CreateVertexBuffer(corners, sizeof(float) * 8, Layout(ShaderDataType.Float2)));
            VertexBuffer values = assets.CreateVertexBuffer(sizeof(int) * 4, Layout(ShaderDataType.Int));
            int[] sevens = { 7, 7, 7, 7 };
            // The array is pinned so that its address stays valid while SetData copies 16 bytes
            // from it.
            fixed (int* data = sevens) values.SetData(data, sizeof(int) * 4);
            array.AddVertexBuffer(values);
            array.IndexBuffer = assets.CreateIndexBuffer(new uint[] { 0, 1, 2, 2, 3, 0 }, 6);
            ClearTo(layer, Color.Blue);
            // The shader is expected to draw red only when the integer attribute reaches its
            // location with the value 7.
            assets.CreateShader("assets/shaders/IntValue.glsl").Bind();
            layer.Services.GetInstance<IRenderApi>().DrawIndexed(array);
            seen[0] = TestApplication.ReadPixel(80, 120);
        });
        AssertPixels(seen, Pixel.Red);
    }

    [Fact]
    public void GpuObjectsTheGameDropsAreFinalizedOffTheContextsThreadWithoutACrash()
    {
        WeakReference[] dropped = null;
        RunOnce(layer =>
        {
            // The objects are created in a non-inlined method so that no local here keeps them
            // reachable when the collection runs.
            dropped = CreateAndDrop(layer.Services.GetInstance<IAssetFactory>());
            GC.Collect();
            GC.WaitForPendingFinalizers();
        });
        // Every weak reference must be dead, so each GPU object was finalized while the
        // application was still running.
        Assert.All(dropped, reference => Assert.False(reference.IsAlive));
    }

    // ---- Helpers ----

    // A scene as a game layer builds it, drawn each Update; probe runs after OnUpdate until it returns true.
    private static void RunScene(Action<Scene, IAssetFactory, OrtographicCamera> build,
        Func<ProbeLayer, int, bool> probe, Action<Event> onEvent = null)
    {
        Scene scene = null;
        new TestApplication
        {
            // The 120-frame cap ends the run if the probe never returns true, so a failing test
            // still terminates.
            MaxFrames = 120,
            Attach = layer =>
            {
                scene = layer.Services.GetInstance<ISceneManager>().CreateScene("Rendering");
                scene.AddSystem<SpriteRendererSystem>();
                var camera = new OrtographicCamera(Application.Instance.Window.AspectRatio, 2);
                scene.CreateGameObject("Camera").AddComponent<OrtographicCameraComponent>(camera);
                build(scene, layer.Services.GetInstance<IAssetFactory>(), camera);
                scene.Begin();
            },
            Update = (layer, step) =>
            {
                // Resetting before OnUpdate makes the statistics cover only the current frame's
                // drawing.
                layer.Services.GetInstance<IRenderer2D>().ResetStats();
                scene.OnUpdate(step);
                // The probe runs after the scene has drawn, with the layer's frame counter
                // starting at 0.
                if (probe(layer, layer.Frame)) Application.Instance.Close();
            },
            Event = (_, e) => { scene.OnEvent(e); onEvent?.Invoke(e); },
            Detach = _ => scene.End()
        }.Run();
    }

    private static Pixel[] Draw(Action<Scene, IAssetFactory, OrtographicCamera> build, params (float x, float y)[] points)
    {
        Pixel[] seen = null;
        // A few frames in, so that a window just created under load has settled.
        RunScene(build, (_, frame) => frame >= 2 && (seen = Read(points)) != null);
        return seen;
    }

    // Resizes the window to 400x200; measure runs on the second frame after the event reached the scene.
    private static void RunResized(Action<Scene, IAssetFactory, OrtographicCamera> build,
        Action<Event> onEvent, Action measure)
    {
        bool resized = false;
        int after = 0;
        RunScene(build, (_, frame) =>
        {
            // The resize is requested on frame 0; its event arrives through the onEvent handler
            // below.
            if (frame == 0) TestApplication.ResizeWindow(400, 200);
            // after is incremented only once the event has been seen, so measure runs on the
            // second probe call after that.
            if (!resized || ++after < 2) return false;
            measure();
            return true;
        }, e =>
        {
            // |= keeps resized true once any WindowResizeEvent has passed through, whatever events
            // follow.
            resized |= e is WindowResizeEvent;
            onEvent?.Invoke(e);
        });
    }

    /// <summary>
    /// The body runs once, in the first Update, where the layer's services are available.
    /// </summary>
    private static void RunOnce(Action<ProbeLayer> body) =>
        new TestApplication { Update = (layer, _) => { body(layer); Application.Instance.Close(); } }.Run();

    private static FrameBuffer CreateFrameBuffer(ProbeLayer layer) => layer.Services.GetInstance<IAssetFactory>()
        .CreateFrameBuffer(new FrameBufferSpecification { Width = 64, Height = 32 });

    private static void ClearTo(ProbeLayer layer, Color color)
    {
        var api = layer.Services.GetInstance<IRenderApi>();
        api.SetClearColor(color);
        api.Clear();
    }

    /// <summary>
    /// One attribute named a_Value, of the given type, makes up the whole layout.
    /// </summary>
    private static BufferLayout Layout(ShaderDataType type) => new(new List<BufferElement> { new(type, "a_Value") });

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference[] CreateAndDrop(IAssetFactory assets) => new WeakReference[]
    {
        new(assets.CreateVertexArray()), new(assets.CreateVertexBuffer(16, Layout(ShaderDataType.Float4))),
        new(assets.CreateIndexBuffer(new uint[] { 0 }, 1)), new(assets.CreateTexture2D("dropped", 1, 1))
    };

    /// <summary>
    /// The casts truncate toward zero, so (-1.5, 1) maps to pixel (70, 60).
    /// </summary>
    private static Pixel[] Read(params (float x, float y)[] points) =>
        Array.ConvertAll(points, p => TestApplication.ReadPixel((int)(160 + 60 * p.x), (int)(120 - 60 * p.y)));

    private static Sprite Load(IAssetFactory assets, string path, int pixelsPerUnit)
    {
        Texture2D texture = assets.CreateTexture2D(path);
        texture.PixelsPerUnit = pixelsPerUnit;
        return texture.CreateSprite();
    }

    private static Sprite Untextured(IAssetFactory assets)
    {
        // The blank 1x1 texture is used only to build the sprite; clearing Texture afterwards
        // makes the quad draw as white times its colour.
        Sprite sprite = assets.CreateTexture2D("blank", 1, 1).CreateSprite();
        sprite.Texture = null;
        return sprite;
    }

    private static SpriteRendererComponent AddSprite(Scene scene, Sprite sprite, float x, float y, Color? color = null)
    {
        GameObject go = scene.CreateGameObject("Sprite");
        go.GetComponent<Transform2DComponent>().Position = new Vector3(x, y, 0);
        // White is the default tint, so textured sprites show their texels unchanged.
        return go.AddComponent<SpriteRendererComponent>(sprite, color ?? Color.White);
    }

    private static void AssertPixels(Pixel[] seen, params Pixel[] expected)
    {
        Assert.NotNull(seen);
        // Only the first expected.Length entries are checked, and alpha is ignored.
        for (int i = 0; i < expected.Length; i++)
            Assert.True(Math.Abs(seen[i].R - expected[i].R) <= 8 && Math.Abs(seen[i].G - expected[i].G) <= 8 &&
                        Math.Abs(seen[i].B - expected[i].B) <= 8, $"point {i}: expected {expected[i]}, saw {seen[i]}");
    }
}
