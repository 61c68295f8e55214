/*
 * Builds a demo scene when the layer is attached and drives it frame by frame. OnAttach adds the
 * sprite, animation and script systems, creates the game objects and calls Begin only after all of
 * them exist. OnUpdate resets the renderer's counters before updating the scene, so the numbers
 * OnImGui shows come from the draws made since that reset. OnDetach ends the scene. Events reach
 * the scene first and only then the Escape check.
 */
using System.Numerics;
using Akytos;
using Akytos.Events;
using ImGuiNET;
using Silk.NET.GLFW;

namespace Sandbox
{
    /// <summary>
    /// A scene with a camera, sprites cut from a sprite sheet, an untextured quad, two animations and
    /// a sprite moved with the arrow keys. Escape closes the application.
    /// </summary>
    public class SandboxLayer : ILayer
    {
        private readonly ISceneManager sceneManager;
        private readonly IAssetFactory assetFactory;
        private readonly IRenderer2D renderer;
        /// <summary>
        /// Set only in OnAttach; OnUpdate, OnEvent and OnDetach all dereference it, so they rely on
        /// the layer being attached first.
        /// </summary>
        private Scene scene;

        public SandboxLayer(ISceneManager sceneManager, IAssetFactory assetFactory, IRenderer2D renderer)
        {
            this.sceneManager = sceneManager;
            this.assetFactory = assetFactory;
            this.renderer = renderer;
        }

        public string Name => "Sandbox";

        public void OnAttach()
        {
            this.scene = this.sceneManager.CreateScene("Sandbox");
            this.scene.AddSystem<SpriteRendererSystem>();
            this.scene.AddSystem<AnimationSystem>();
            this.scene.AddSystem<ScriptSystem>();

            var camera = this.scene.CreateGameObject("Camera");
            camera.AddComponent<OrtographicCameraComponent>(
                new OrtographicCamera(Application.Instance.Window.AspectRatio, 3.0f));

            Texture2D sheet = this.assetFactory.CreateTexture2D("assets/SpriteSheet.png");
            // Cuts the sheet into 32 by 32 cells; frames[0] and frames[3] below need the sheet to
            // yield at least four of them.
            Sprite[] frames = sheet.CreateSprites(32, 32);

            var player = this.scene.CreateGameObject("Player");
            var playerSprite = player.AddComponent<SpriteRendererComponent>(frames[0], Color.White);
            playerSprite.AdditionalSettings.OrderInLayer = 2;
            player.AddBehavior<PlayerMovement>();
            var walk = new AnimationClip(AnimationBlendMode.Discrete);
            // Keys this renderer's Sprite property with every cut frame, under the discrete blend
            // mode set on the clip, and the clip is then handed to the player's animator.
            walk.AddKeyFrames(playerSprite, 1.0f, nameof(SpriteRendererComponent.Sprite), frames);
            player.AddComponent<AnimatorComponent>().CurrentAnimation = walk;

            var tinted = this.scene.CreateGameObject("Tinted");
            var tintedSprite = tinted.AddComponent<SpriteRendererComponent>(frames[3], Color.Green);
            tintedSprite.AdditionalSettings.FlipX = true;
            tintedSprite.AdditionalSettings.OrderInLayer = 1;
            // The object was never given a transform in this method, yet GetComponent is
            // dereferenced at once, so CreateGameObject must add a Transform2DComponent itself.
            tinted.GetComponent<Transform2DComponent>().Position = new Vector3(-2.0f, 0.0f, 0.0f);

            var quad = this.scene.CreateGameObject("Quad");
            Sprite white = sheet.CreateSprite("White");
            // Clearing the texture leaves only the colour passed below, which is what makes this
            // the untextured quad.
            white.Texture = null;
            quad.AddComponent<SpriteRendererComponent>(white, Color.Red);
            var quadTransform = quad.GetComponent<Transform2DComponent>();
            quadTransform.Position = new Vector3(2.0f, 0.0f, 0.0f);
            var spin = new AnimationClip();
            // Rotation goes from 0 at time 0 to 360 at time 4.0; if the clip's default blend mode
            // interpolates, time 2.0 gives 180.
            spin.AddKeyFrame(quadTransform, 0.0f, nameof(Transform2DComponent.Rotation), 0.0f);
            spin.AddKeyFrame(quadTransform, 4.0f, nameof(Transform2DComponent.Rotation), 360.0f);
            quad.AddComponent<AnimatorComponent>().CurrentAnimation = spin;

            this.scene.Begin();
        }

        public void OnDetach()
        {
            this.scene.End();
        }

        public void OnUpdate(Timestep step)
        {
            this.renderer.ResetStats();
            this.scene.OnUpdate(step);
        }

        public void OnEvent(Event e)
        {
            this.scene.OnEvent(e);
            new EventDispatcher(e).Dispatch<KeyPressedEvent>(OnKeyPressed);
        }

        public void OnImGui()
        {
            var application = Application.Instance;
            RenderStatistics statistics = this.renderer.Statistics;
            ImGui.Begin("Statistics");
            ImGui.Text($"Draw calls: {statistics.DrawCalls}");
            ImGui.Text($"Quads: {statistics.QuadCount}");
            ImGui.Text($"Vertices: {statistics.TotalVertexCount}");
            ImGui.Text($"Indices: {statistics.TotalIndexCount}");
            ImGui.Separator();
            ImGui.Text(application.ProfileResult);
            ImGui.Text(application.LayersProfileResult);
            ImGui.Text(application.ImGuiProfileResult);
            ImGui.Text(application.WindowProfileResult);
            ImGui.End();
        }

        private bool OnKeyPressed(KeyPressedEvent e)
        {
            if (e.KeyCode == Keys.Escape) Application.Instance.Close();
            // Returns false for every key, Escape included, so this dispatch never marks the event
            // as handled.
            return false;
        }
    }

    /// <summary>
    /// Moves its game object with the arrow keys.
    /// </summary>
    public class PlayerMovement : GameBehavior
    {
        private const float Speed = 2.0f;

        public override void OnUpdate(Timestep step)
        {
            // Opposite keys cancel, so Left and Right together leave X at 0. Diagonals are not
            // normalised: Up with Right moves about 1.41 times as fast as one key alone.
            var direction = Vector2.Zero;
            if (Input.GetKeyPressed(Keys.Left)) direction.X -= 1.0f;
            if (Input.GetKeyPressed(Keys.Right)) direction.X += 1.0f;
            if (Input.GetKeyPressed(Keys.Up)) direction.Y += 1.0f;
            if (Input.GetKeyPressed(Keys.Down)) direction.Y -= 1.0f;

            var transform = GetComponent<Transform2DComponent>();
            // The Timestep is multiplied into a Vector2, so it must convert to float; Z is left
            // unchanged. With Right held and a step of 0.016, X grows by 2.0 × 0.016 = 0.032.
            transform.Position += new Vector3(direction * Speed * step, 0.0f);
        }
    }
}
