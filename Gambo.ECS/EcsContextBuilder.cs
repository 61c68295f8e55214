using System;

namespace Gambo.ECS
{
    /// <summary>
    /// Builds an <see cref="EcsContext"/> with the service provider its systems are resolved from.
    /// </summary>
    public class EcsContextBuilder
    {
        private IServiceProvider serviceProvider;

        public EcsContextBuilder WithServiceProvider(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            return this;
        }

        public EcsContext Build()
        {
            return new EcsContext(serviceProvider);
        }
    }
}
