/*
 * Creates a behavior with Activator using args as constructor arguments, links it to the game
 * object and attaches it as a ScriptableComponent.
 */
namespace Akytos
{
    public static class GameObjectExtensions
    {
        public static TBehavior AddBehavior<TBehavior>(this GameObject gameObject, params object[] args) 
            where TBehavior : GameBehavior
        {
            var behavior = (TBehavior) System.Activator.CreateInstance(typeof(TBehavior), args);
            Debug.Assert(behavior != null, "Failed to create an instance of behavior " + typeof(TBehavior).Name);
            
            behavior.GameObject = gameObject;
            gameObject.AddComponent<ScriptableComponent>(behavior);

            return behavior;
        }
    }
}
