using Akytos.Analysis;
using Akytos.Events;

using Gambo.ECS;

namespace Akytos
{
    /// <summary>
    /// The base class for every System
    /// </summary>
    public abstract class SystemBase : EcsSystem
    {
        public ProfileResult ProfileResult { get; private set; }
        
        /// <summary>
        /// Each update is timed under the runtime type name, so ProfileResult reflects the latest
        /// update.
        /// </summary>
        internal void OnUpdateBase(Timestep step)
        {
            using (CreateTimer())
            {
                OnUpdate(step);
            }
        }

        /// <summary>
        /// Internal virtual: only types in this assembly can override it.
        /// </summary>
        internal virtual void OnCreate()
        {
            // Method is meant to be overwritten in derived class.
        }

        public virtual void OnEvent(Event e)
        {
            // Method is meant to be overwritten in derived class.
        }

        protected virtual void OnUpdate(Timestep step)
        {
            // Method is meant to be overwritten in derived class.
        }

        private Timer CreateTimer()
        {
            return new(this.GetType().Name, 
                result => ProfileResult = result);
        }

        public virtual void OnDestroy()
        {
            // method is meant to be overwritten in derived class
        }
    }
}
