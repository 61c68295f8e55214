using Akytos.Events;
using ImGuiNET;

namespace Akytos;

public class ImGuiLayer : ILayer, IGameInstance {
   private static bool isInitialized;
   private readonly IImGuiWindowController imGuiWindowController;
   private readonly IImGuiController imGuiController;

   public ImGuiLayer(IImGuiController imGuiController, IImGuiWindowController imGuiWindowController) {
      this.imGuiController = imGuiController;
      this.imGuiWindowController = imGuiWindowController;
   }

   public bool BlockEvents { get; set; }
   public string Name => "ImGui";

   public void OnDetach() {
      imGuiController.Shutdown();
      imGuiWindowController.Shutdown();
      ImGui.DestroyContext();
   }

   /// <summary>
   /// The platform controllers start their frames before ImGui.NewFrame, which reads the input and
   /// display state they provide.
   /// </summary>
   public void Begin() {
      imGuiController.NewFrame();
      imGuiWindowController.NewFrame();
      ImGui.NewFrame();
   }

   public void OnImGui() {

   }

   public void OnEvent(Event e) {
      // With BlockEvents off, events are never marked handled here and pass through untouched.
      if (!BlockEvents) return;

      ImGuiIOPtr io = ImGui.GetIO();
      // The |= keeps an event handled if it already was; mouse and keyboard events are claimed
      // only while ImGui wants that input.
      e.Handled |= e.IsInCategory(EventCategory.Mouse) & io.WantCaptureMouse;
      e.Handled |= e.IsInCategory(EventCategory.Keyboard) & io.WantCaptureKeyboard;
   }

   public void OnUpdate(Timestep step) {
   }
}
