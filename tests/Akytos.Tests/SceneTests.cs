/*
 * Tests the scene API from inside a running TestApplication, where ISceneManager and other
 * services come from the layer. RunWithScene creates a scene named "Test" in the first Update,
 * passes it with the layer to the test body, then closes the application. The tests cover scene
 * name reuse, game objects and their components, systems built from services or from explicit
 * arguments, and ScriptSystem driving GameBehavior callbacks. The nested RecordingSystem and
 * RecordingBehavior append to a shared list, so tests can assert the order in which callbacks are
 * made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Akytos.Events;
using LightInject;
using Xunit;

namespace Akytos.Tests
{
    /// <summary>
    /// Scenes as a game reaches them: ISceneManager from the layer's services, inside a run.
    /// </summary>
    public class SceneTests
    {
        private static void RunWithScene(Action<Scene, ProbeLayer> act)
        {
            var app = new TestApplication
            {
                Update = (layer, _) =>
                {
                    // The scene is created inside Update because the services are reached through
                    // the running layer.
                    var scene = layer.Services.GetInstance<ISceneManager>().CreateScene("Test");
                    act(scene, layer);
                    Application.Instance.Close();
                }
            };
            app.Run();
        }

        [Fact]
        public void SceneManagerKeepsOneSceneANameAndTheFirstIsCurrent()
        {
            RunWithScene((scene, layer) =>
            {
                var manager = layer.Services.GetInstance<ISceneManager>();
                // Creating a scene under an existing name returns the scene already stored, and
                // the first scene created stays current.
                Assert.Same(scene, manager.CreateScene("Test"));
                Assert.NotSame(scene, manager.CreateScene("Other"));
                Assert.Same(scene, manager.CurrentScene);
            });
        }

        [Fact]
        public void GameObjectsHaveANameATransformAndOneComponentOfEachType()
        {
            RunWithScene((scene, _) =>
            {
                var hero = scene.CreateGameObject("Hero");
                var other = scene.CreateGameObject("Other");
                var transform = hero.GetComponent<Transform2DComponent>();
                var sprite = hero.AddComponent<SpriteRendererComponent>();

                Assert.Equal("Hero", hero.Name);
                Assert.NotEqual(hero.ID, other.ID);
                // A new game object gets a Transform2DComponent automatically, with zero position,
                // unit scale and zero rotation.
                Assert.Equal((Vector3.Zero, Vector2.One, 0f), (transform.Position, transform.Scale, transform.Rotation));
                Assert.Same(sprite, hero.GetComponent<SpriteRendererComponent>());
                Assert.Null(other.GetComponent<SpriteRendererComponent>());
                // A second component of a type the object already has throws instead of replacing
                // the first.
                Assert.Throws<InvalidOperationException>(() => hero.AddComponent<SpriteRendererComponent>());
                // GameObjects lists objects in the order they were created.
                Assert.Equal(new[] { hero, other }, scene.GameObjects);
            });
        }

        [Fact]
        public void SystemsAreBuiltFromServicesOrArgsAndOnlyEnabledOnesRun()
        {
            var log = new List<string>();
            RunWithScene((scene, layer) =>
            {
                // InjectedSystem's constructor parameter is resolved from the services; the
                // RecordingSystems take the arguments given here.
                var injected = scene.AddSystem<InjectedSystem>();
                var given = scene.AddSystem<RecordingSystem>("Given", log);
                var disabled = scene.AddSystem<RecordingSystem>("Disabled", log);
                disabled.Enabled = false;
                scene.CreateGameObject("Drawn").AddComponent<SpriteRendererComponent>();
                scene.CreateGameObject("Bare");

                scene.OnUpdate(default);
                scene.OnEvent(new WindowCloseEvent());
                scene.End();

                Assert.Same(layer.Services.GetInstance<IShaderLibrary>(), injected.Library);
                // Only "Drawn" has both a sprite and a transform, so the count is 1; the disabled
                // system logs no update, event or destroy.
                Assert.Equal(new[] { "Given update 1", "Given WindowClose", "Given destroy" }, log);
                Assert.Equal("RecordingSystem", given.ProfileResult.Name);
                // The disabled system still counts among the scene's three systems.
                Assert.Equal(3, scene.Systems.Count);
            });
        }

        [Fact]
        public void ScriptSystemRunsBehaviorsWithTheirComponentHelpers()
        {
            var log = new List<string>();
            RunWithScene((scene, _) =>
            {
                scene.AddSystem<ScriptSystem>();
                var player = scene.CreateGameObject("Player");
                var behavior = player.AddBehavior<RecordingBehavior>(log);
                scene.CreateGameObject("Enemy").AddBehavior<RecordingBehavior>(log);

                scene.Begin();
                scene.OnUpdate(default);
                behavior.Enabled = false;
                scene.OnUpdate(default);
                ((IGameInstance)behavior).OnEvent(new WindowCloseEvent());
                scene.End();

                // Begin calls each behaviour's OnCreate, and the second update reaches only Enemy
                // once Player's behaviour is disabled; an event sent straight to the disabled
                // behaviour is still logged.
                Assert.Equal(new[] { "create", "create", "update Player", "update Enemy", "update Enemy", "event WindowClose", "destroy", "destroy" }, log);
                Assert.Same(player.GetComponent<SpriteRendererComponent>(), behavior.Added);
                // Adding a second RecordingBehavior to the same object throws, just as a duplicate
                // component does.
                Assert.Throws<InvalidOperationException>(() => behavior.AddBehavior<RecordingBehavior>(log));
            });
        }

        public class InjectedSystem : SystemBase
        {
            public InjectedSystem(IShaderLibrary library)
            {
                this.Library = library;
            }

            public IShaderLibrary Library { get; }
        }

        public class RecordingSystem : SystemBase
        {
            private readonly string name;
            private readonly List<string> log;

            public RecordingSystem(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            protected override void OnUpdate(Timestep step)
            {
                // The count includes only objects that have both a sprite and a transform.
                int pairs = Registry.View<SpriteRendererComponent, Transform2DComponent>().Count();
                this.log.Add($"{this.name} update {pairs}");
            }

            public override void OnEvent(Event e) => this.log.Add($"{this.name} {e.EventType}");
            public override void OnDestroy() => this.log.Add($"{this.name} destroy");
        }

        public class RecordingBehavior : GameBehavior
        {
            private readonly List<string> log;

            public RecordingBehavior(List<string> log)
            {
                this.log = log;
            }

            public SpriteRendererComponent Added { get; private set; }

            public override void OnCreate()
            {
                // OnCreate adds a sprite component through the behaviour's helper; the test checks
                // that it is the object's own component.
                this.Added = AddComponent<SpriteRendererComponent>();
                this.log.Add("create");
            }

            public override void OnUpdate(Timestep step) =>
                this.log.Add("update " + GetComponent<NameComponent>().Name);

            public override void OnEvent(Event e) => this.log.Add("event " + e.EventType);
            public override void OnDestroy() => this.log.Add("destroy");
        }
    }
}
