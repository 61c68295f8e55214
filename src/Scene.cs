/*
 * A named scene that wraps an ECS context built from the service container. Begin, OnUpdate,
 * OnEvent and End each visit the context's systems in order and skip disabled ones.
 * CreateGameObject makes entities that always start with a name and a default transform.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Akytos.Events;

using Gambo.ECS;

using LightInject;
using LightInject.Microsoft.DependencyInjection;

using Microsoft.Extensions.DependencyInjection;

namespace Akytos
{
    public class Scene : IGameInstance
    {
        private readonly EcsContext context;
        private readonly List<GameObject> gameObjectsInScene;

        internal Scene(string name, IServiceContainer serviceContainer = null)
        {
            Name = name;
            if (serviceContainer != null)
            {
                // The context is built only when a container is supplied, through a service
                // provider created from it.
                context = new EcsContextBuilder()
                    .WithServiceProvider(serviceContainer.CreateServiceProvider(new ServiceCollection()))
                    .Build();
            }

            gameObjectsInScene = new List<GameObject>();
        }

        public string Name { get; }

        /// <summary>
        /// Wraps the live list without copying it, so later additions show through an existing
        /// wrapper.
        /// </summary>
        public ReadOnlyCollection<GameObject> GameObjects => new(gameObjectsInScene);

        public ReadOnlyCollection<EcsSystem> Systems => context.Systems;

        public void OnUpdate(Timestep step)
        {
            // The foreach casts every system to SystemBase, so each added system must derive from
            // it or the cast throws.
            foreach (SystemBase system in context.Systems)
            {
                if (!system.Enabled) continue;

                system.OnUpdateBase(step);
            }
        }

        public void OnEvent(Event e)
        {
            foreach (SystemBase system in context.Systems)
            {
                if (!system.Enabled) continue;

                system.OnEvent(e);
            }
        }

        public void Begin()
        {
            foreach (SystemBase system in context.Systems)
            {
                if (!system.Enabled) continue;

                system.OnCreate();
            }
        }

        public void End()
        {
            foreach (SystemBase system in context.Systems)
            {
                if (!system.Enabled) continue;

                system.OnDestroy();
            }
        }

        public GameObject CreateGameObject(string name)
        {
            var entity = context.Registry.CreateEntity();
            var go = new GameObject(entity, context.Registry);

            // Every game object starts with a NameComponent and a default Transform2DComponent.
            go.AddComponent<NameComponent>(name);
            go.AddComponent<Transform2DComponent>();
            gameObjectsInScene.Add(go);

            return go;
        }

        public TSystem AddSystem<TSystem>(params object[] args) where TSystem : EcsSystem
        {
            // With no arguments the plain overload is used; otherwise the args are forwarded to
            // the context's overload.
            if (args.Length == 0)
                return context.AddSystem<TSystem>();

            return context.AddSystem<TSystem>(true, args);
        }
    }
}
