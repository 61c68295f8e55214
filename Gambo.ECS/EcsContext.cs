using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Gambo.ECS
{
    /// <summary>
    /// Holds a registry and the systems that work on it, built with services from a provider.
    /// </summary>
    public class EcsContext
    {
        private readonly IServiceProvider serviceProvider;
        private readonly List<EcsSystem> systems = new();

        internal EcsContext(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public EcsRegistry Registry { get; } = new();

        public ReadOnlyCollection<EcsSystem> Systems => systems.AsReadOnly();

        /// <summary>
        /// Builds the system with each constructor parameter resolved from the service provider.
        /// </summary>
        public T AddSystem<T>() where T : EcsSystem
        {
            var constructor = typeof(T).GetConstructors().First();
            var args = constructor.GetParameters()
                .Select(p => this.serviceProvider.GetService(p.ParameterType)
                    ?? throw new InvalidOperationException(
                        $"No service of type {p.ParameterType.Name} for parameter {p.Name} of {typeof(T).Name}"))
                .ToArray();

            return Add((T)constructor.Invoke(args), true);
        }

        /// <summary>
        /// Builds the system from the given constructor args.
        /// </summary>
        public T AddSystem<T>(bool enabled, params object[] args) where T : EcsSystem
        {
            return Add((T)Activator.CreateInstance(typeof(T), args), enabled);
        }

        private T Add<T>(T system, bool enabled) where T : EcsSystem
        {
            system.Registry = Registry;
            system.Enabled = enabled;
            systems.Add(system);
            return system;
        }
    }
}
