using Akytos.Events;
using Akytos.OpenGL;
using ImGuiNET;
using Glfw = Silk.NET.GLFW.Glfw;
using WindowHandle = Silk.NET.GLFW.WindowHandle;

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

   /// <summary>
   /// Only one ImGui context may be live at a time. ViewportsEnable is set before the window
   /// controller initializes, since it installs the viewport hooks only when the flag is on.
   /// </summary>
   public unsafe void OnAttach() {
      if (isInitialized) throw new ImGuiException("An ImGui context is already live.");

      ImGui.CreateContext();
      ImGuiIOPtr io = ImGui.GetIO();
      io.ConfigFlags |= ImGuiConfigFlags.DockingEnable;
      io.ConfigFlags |= ImGuiConfigFlags.ViewportsEnable;

      imGuiWindowController.Initialize((WindowHandle*) Application.Instance.Window.Handle, installCallbacks: true,
         GlfwClientApi.OpenGL);
      imGuiController.Initialize();
      isInitialized = true;
   }

   public void OnDetach() {
      imGuiController.Shutdown();
      imGuiWindowController.Shutdown();
      ImGui.DestroyContext();
      isInitialized = false;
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

   /// <summary>
   /// Viewport windows are drawn with their own contexts, so the application window's context is
   /// made current again before returning.
   /// </summary>
   public unsafe void End() {
      ImGui.Render();
      imGuiController.Render(ImGui.GetDrawData());
      Glfw.GetApi().MakeContextCurrent((WindowHandle*) Application.Instance.Window.Handle);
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
