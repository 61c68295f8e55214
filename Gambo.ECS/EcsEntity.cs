namespace Gambo.ECS
{
    /// <summary>
    /// A handle to an entity of an <see cref="EcsRegistry"/>, identified by its ID.
    /// </summary>
    public class EcsEntity
    {
        internal EcsEntity(int id)
        {
            ID = id;
        }

        public int ID { get; }
    }
}
