using System;
using Akytos.Events;

namespace Akytos;

/// <summary>
/// Base for user scripts; the owning GameObject is set internally and must be assigned before the
/// helpers below are used.
/// </summary>
public class GameBehavior : IGameInstance, IComponent {
   internal GameObject GameObject { get; set; }
   public virtual void OnCreate() { }
   public virtual void OnDestroy() { }
   public virtual void OnEvent(Event e) { }
   public virtual void OnUpdate(Timestep step) { }

   #region GameObject Methods
   /// <summary>
   /// Retrieves the component of the GameObject this behavior is attached to.
   /// </summary>
   /// <typeparam name="TComponent">The type to retrieve.</typeparam>
   /// <returns>If a component of that type was attached, returns that component. Otherwise returns null.</returns>
   public TComponent GetComponent<TComponent>() where TComponent : class {
      return GameObject.GetComponent<TComponent>();
   }

   /// <summary>
   /// Attaches a component to the GameObject this GameBehavior is attached to.
   /// </summary>
   /// <typeparam name="TComponent">The type to register as a component.</typeparam>
   /// <param name="args">The constructor args of the component.</param>
   /// <returns>Returns the created component</returns>
   /// <exception cref="MissingMethodException">Is thrown when the constructor of the component does not match the provided constructor args.</exception>
   /// <exception cref="ArgumentException">If a new component could not be created</exception>
   /// <exception cref="InvalidOperationException">If a component is already attached to this GameObject.</exception>
   public TComponent AddComponent<TComponent>(params object[] args) where TComponent : class {
      return GameObject.AddComponent<TComponent>(args);
   }

   /// <summary>
   /// Attaches a GameBehavior to the GameObject this GameBehavior is attached to.
   /// </summary>
   /// <typeparam name="TBehavior">The type to register as a GameBehavior.</typeparam>
   /// <param name="args">The constructor args of the GameBehavior.</param>
   /// <returns>Returns the new GameBehavior</returns>
   /// <exception cref="MissingMethodException">Is thrown when the constructor of the GameBehavior does not match the provided constructor args.</exception>
   /// <exception cref="ArgumentException">If a new GameBehavior could not be created</exception>
   /// <exception cref="InvalidOperationException">If a GameBehavior is already attached to this GameObject.</exception>
   public TBehavior AddBehavior<TBehavior>(params object[] args) where TBehavior : GameBehavior {
      return GameObject.AddBehavior<TBehavior>(args);
   }
   #endregion

   /// <summary>
   /// Starts true; while false, ScriptSystem skips this behavior's OnUpdate.
   /// </summary>
   public bool Enabled { get; set; } = true;
}
