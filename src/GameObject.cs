using Gambo.ECS;

namespace Akytos
{
    /// <summary>
    /// A lightweight handle over an entity and its registry. Components live in the registry, not
    /// here.
    /// </summary>
    public class GameObject
    {
        private readonly EcsEntity entity;
        private readonly EcsRegistry registry;

        internal GameObject(EcsEntity entity, EcsRegistry registry)
        {
            this.entity = entity;
            this.registry = registry;
        }

        public int ID => entity.ID;

        public string Name => GetName();

        /// <summary>
        /// A simple helper method to add a component to this <see cref="GameObject"/>
        /// </summary>
        /// <typeparam name="TComponent">The component type</typeparam>
        /// <param name="args">Possible arguments for the constructor</param>
        /// <returns>The created component instance</returns>
        public TComponent AddComponent<TComponent>(params object[] args) where TComponent : class
        {
            // args are forwarded to the registry for the component's constructor.
            return registry.AddComponent<TComponent>(entity, args);
        }

        public TComponent GetComponent<TComponent>() where TComponent : class
        {
            return registry.GetComponent<TComponent>(entity);
        }

        /// <summary>
        /// Without a NameComponent this logs a warning on every access and returns an empty string.
        /// </summary>
        private string GetName()
        {
            var nameComponent = GetComponent<NameComponent>();
            if (nameComponent == null)
            {
                Debug.LogWarning($"No NameComponent was found on entity {entity.ID}");
                return "";
            }

            return nameComponent.Name;
        }
    }
}
