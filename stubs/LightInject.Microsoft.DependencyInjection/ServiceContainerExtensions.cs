// A small stand-in for the LightInject.Microsoft.DependencyInjection package, which no registry
// here serves, holding only the one extension that Scene.cs calls.
using System;

using Microsoft.Extensions.DependencyInjection;

namespace LightInject.Microsoft.DependencyInjection
{
    public static class ServiceContainerExtensions
    {
        /// <summary>
        /// Registers the collection's services in the container and returns a provider over it.
        /// </summary>
        public static IServiceProvider CreateServiceProvider(this IServiceContainer container,
            IServiceCollection serviceCollection)
        {
            var provider = new ContainerServiceProvider(container);
            foreach (var descriptor in serviceCollection)
            {
                if (descriptor.ImplementationInstance != null)
                {
                    container.RegisterInstance(descriptor.ServiceType, descriptor.ImplementationInstance);
                    continue;
                }

                var registration = new ServiceRegistration
                {
                    ServiceType = descriptor.ServiceType,
                    ServiceName = string.Empty,
                    Lifetime = CreateLifetime(descriptor.Lifetime)
                };
                if (descriptor.ImplementationFactory != null)
                {
                    var factory = descriptor.ImplementationFactory;
                    registration.FactoryExpression = new Func<IServiceFactory, object>(_ => factory(provider));
                }
                else
                {
                    registration.ImplementingType = descriptor.ImplementationType;
                }

                container.Register(registration);
            }

            return provider;
        }

        private static ILifetime CreateLifetime(ServiceLifetime lifetime)
        {
            return lifetime switch
            {
                ServiceLifetime.Singleton => new PerContainerLifetime(),
                ServiceLifetime.Scoped => new PerScopeLifetime(),
                _ => null
            };
        }

        private class ContainerServiceProvider : IServiceProvider
        {
            private readonly IServiceContainer container;

            public ContainerServiceProvider(IServiceContainer container)
            {
                this.container = container;
            }

            public object GetService(Type serviceType)
            {
                return this.container.TryGetInstance(serviceType);
            }
        }
    }
}
