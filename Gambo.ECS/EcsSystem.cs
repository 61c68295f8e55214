namespace Gambo.ECS
{
    /// <summary>
    /// The base of every system; its context sets the registry it works on.
    /// </summary>
    public abstract class EcsSystem
    {
        public EcsRegistry Registry { get; internal set; }

        public bool Enabled { get; set; }
    }
}
