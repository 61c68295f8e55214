/*
 * Drives every ScriptableComponent in the registry. OnCreate and OnDestroy reach each behavior
 * whatever its Enabled flag, while OnUpdate calls only enabled behaviors, all with the same step.
 */
namespace Akytos;

public class ScriptSystem : SystemBase {
   internal override void OnCreate() {
      var scriptedComponents = Registry.GetComponentsOfType<ScriptableComponent>();
      foreach (ScriptableComponent component in scriptedComponents) {
         component.GameBehavior.OnCreate();
      }
   }

   protected override void OnUpdate(Timestep step) {
      var scriptedComponents = Registry.GetComponentsOfType<ScriptableComponent>();
      foreach (ScriptableComponent component in scriptedComponents) {
         // Enabled reads the behavior's own flag, so disabling either the component or the
         // behavior stops its updates.
         if(component.Enabled) component.GameBehavior.OnUpdate(step);
      }
   }

   public override void OnDestroy() {
      var scriptedComponents = Registry.GetComponentsOfType<ScriptableComponent>();
      foreach (ScriptableComponent component in scriptedComponents) {
         component.GameBehavior.OnDestroy();
      }
   }
}
