namespace Akytos;

/// <summary>
/// Wraps a behavior for the registry; Enabled is the behavior's own flag and gates only OnUpdate in ScriptSystem.
/// </summary>
internal class ScriptableComponent : IComponent {
   public ScriptableComponent(GameBehavior gameBehavior) {
      this.GameBehavior = gameBehavior;
   }

   public GameBehavior GameBehavior { get; }
   public bool Enabled { get => this.GameBehavior.Enabled; set => this.GameBehavior.Enabled = value; }
}
