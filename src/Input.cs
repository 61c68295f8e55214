/*
 * Static front for input queries. Every member forwards to the service passed to Initialize, so
 * Initialize must run before any query. A later call replaces the service for all callers.
 */
using System.Numerics;

namespace Akytos;

public static class Input {
   private static IInputService inputService;

   public static Vector2 MousePosition => inputService.MousePosition;

   internal static void Initialize(IInputService service) {
      inputService = service;
   }

   public static bool GetKeyPressed(Key key) {
      return inputService.GetKeyPressed(key);
   }

   public static bool GetKeyReleased(Key key) {
      return inputService.GetKeyReleased(key);
   }

   public static bool GetMouseButton(MouseButton mouseButton) {
      return inputService.GetMouseButton(mouseButton);
   }
}
