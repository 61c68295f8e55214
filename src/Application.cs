/*
 * Abstract application host. The constructor builds a LightInject container and resolves the ImGui
 * layer and render API from it. Run then creates the window, initializes rendering and enters the
 * main loop. Each pass of the loop derives a Timestep from the window clock, updates every layer,
 * optionally runs the ImGui pass and updates the window, storing a ProfileResult for each stage.
 * Window events come back through OnEvent, which handles close and resize itself before passing
 * the event to the layers. Derived classes hook in through RegisterServices and Initialize, both
 * called from Run before the loop starts.
 */
using System;
using System.Linq;

using Akytos.Analysis;
using Akytos.Events;

using LightInject;

using Microsoft.Extensions.DependencyInjection;

namespace Akytos
{
    public abstract class Application : ILayerStack
    {
        /// <summary>
        /// Kept in a field so that the same delegate instance is handed to the window in
        /// BaseInitialize.
        /// </summary>
        private readonly OnEvent eventCallback;
        private readonly LayerStack layerStack;
        private readonly IServiceContainer serviceContainer;
        private readonly IRenderApi renderApi;
        private readonly string title;
        private readonly uint windowHeight;
        private readonly uint windowWidth;

        private bool isMinimized;
        private bool isRunning;
        /// <summary>
        /// Window time of the previous frame. It starts at zero, so the first timestep equals the
        /// window's Time value.
        /// </summary>
        private float lastFrameTime;
        private readonly ImGuiLayer imGuiLayer;

        protected Application(string title, uint windowWidth, uint windowHeight)
        {
            this.title = title;
            this.windowWidth = windowWidth;
            this.windowHeight = windowHeight;

            serviceContainer = CreateContainer();
            layerStack = new LayerStack(serviceContainer);
            // Resolved here, before RegisterServices runs, so these instances come from the
            // registrations made in CreateContainer.
            imGuiLayer = serviceContainer.GetInstance<ImGuiLayer>();
            renderApi = serviceContainer.GetInstance<IRenderApi>();

            eventCallback = OnEvent;

            // Each constructed application replaces the static Instance.
            Instance = this;
        }

        public static Application Instance { get; private set; }

        public IWindow Window { get; private set; }

        /// <summary>
        /// Enables or disables the built-in ImGui debug tool
        /// </summary>
        public bool ImGuiEnabled { get; init; }

        public ProfileResult ProfileResult { get; private set; }

        public ProfileResult ImGuiProfileResult { get; private set; }
        
        public ProfileResult LayersProfileResult { get; private set; }
        
        public ProfileResult WindowProfileResult { get; private set; }

        public void PushLayer(ILayer layer)
        {
            layerStack.PushLayer(layer);
        }

        public void PushLayer<T>() where T : ILayer
        {
            layerStack.PushLayer<T>();
        } 

        public void PushOverlay(ILayer overlay)
        {
            layerStack.PushOverlay(overlay);
        }

        public void PushOverlay<T>() where T : ILayer
        {
            layerStack.PushOverlay<T>();
        }

        public void PopLayer(ILayer layer)
        {
            layerStack.PopLayer(layer);
        }

        public void PopLayer<T>() where T : ILayer
        {
            layerStack.PopLayer<T>();
        }

        public void PopOverlay(ILayer overlay)
        {
            layerStack.PopOverlay(overlay);
        }

        public void PopOverlay<T>() where T : ILayer
        {
            layerStack.PopOverlay<T>();
        }

        public void Close()
        {
            isRunning = false;
        }

        public void Run()
        {
            Debug.LogInfo("Starting application: " + title + "...");
            BaseInitialize();
            
            isRunning = true;

            // Disposes the window when Run returns, after the layer stack has been cleared.
            using var window = Window;
            
            Debug.LogInfo("Application started successfully!");
            while(isRunning)
            {
                // While minimized, layer updates and ImGui are skipped; the window still polls its
                // events, so that a restore or a close can arrive.
                if(!isMinimized)
                {
                    using var applicationTimer = new Timer("Application", 
                        result => ProfileResult = result);
                    
                    float time = Window.Time;
                    // The timestep is the time since the previous frame: a Time of 2.016 after
                    // 2.000 gives 0.016 s.
                    Timestep timestep = new(time - lastFrameTime);
                    lastFrameTime = time;

                    using (var timer = new Timer("Layers Update",
                        result => LayersProfileResult = result))
                    {
                        foreach (var layer in layerStack)
                        {
                            layer.OnUpdate(timestep);
                        }
                    }

                    if(ImGuiEnabled)
                    {
                        TickImGui();
                    }

                    using (var timer = new Timer("Window Update",
                        (result) => WindowProfileResult = result))
                    {
                        Window.OnUpdate();
                    }
                }
                else
                {
                    Window.OnUpdate();
                }
            }

            layerStack.Clear();
        }

        protected virtual void RegisterServices(IServiceRegistry serviceRegistry)
        {
        }

        protected virtual void Initialize()
        {
        }

        private void BaseInitialize()
        {
            // Subclass registrations are made before IWindowFactory is resolved, so a derived
            // class can supply the window factory.
            RegisterServices(serviceContainer);
            var windowFactory = serviceContainer.GetInstance<IWindowFactory>();
            Window = windowFactory.CreateWindow(title, windowWidth, windowHeight);
            Window.SetEventCallback(eventCallback);
            renderApi.Init();
            
            if(ImGuiEnabled)
            {
                // The ImGui overlay is pushed only when enabled, matching the check before
                // TickImGui in the loop.
                layerStack.PushOverlay<ImGuiLayer>();
            }
            
            // Initialize runs last, with the window, render API and optional ImGui overlay already
            // set up.
            Initialize();
        }

        private void TickImGui()
        {
            using (var timer = new Timer("ImGui Update", result => ImGuiProfileResult = result))
            {
                // Every layer's OnImGui call is bracketed by Begin and End on the shared ImGui
                // layer.
                imGuiLayer.Begin();
                foreach (var layer in layerStack)
                {
                    layer.OnImGui();
                }
                imGuiLayer.End();
            }
        }

        private void OnEvent(Event e)
        {
            var dispatcher = new EventDispatcher(e);
            dispatcher.Dispatch<WindowCloseEvent>(OnWindowClose);
            dispatcher.Dispatch<WindowResizeEvent>(OnWindowResize);

            // Layers see events in the reverse of update order. The loop stops before the next
            // layer once e.Handled is true.
            foreach (var layer in layerStack.Reverse())
            {
                if (e.Handled) break;

                layer.OnEvent(e);
            }
        }

        private bool OnWindowResize(WindowResizeEvent e)
        {
            // A zero width or height marks the window as minimized, which makes Run skip layer
            // updates. The viewport is set only for nonzero sizes.
            if (e.Width == 0 || e.Height == 0)
            {
                isMinimized = true;
                return false;
            }

            isMinimized = false;
            renderApi.SetViewport(0, 0, e.Width, e.Height);

            return false;
        }

        private bool OnWindowClose(WindowCloseEvent e)
        {
            Debug.LogInfo("Closing application.");
            // Ends the main loop after the current iteration finishes, the same as Close.
            isRunning = false;
            return true;
        }

        private static IServiceContainer CreateContainer()
        {
            var container = new ServiceContainer();
            container.RegisterFrom<CompositionRoot>();

            // Microsoft's Dependency container needs a service provider registration
            container.RegisterSingleton<IServiceFactory>(_ => container);
            // Registering the container as IServiceContainer lets constructor-injected services,
            // such as SceneManager, receive the container itself.
            container.RegisterSingleton<IServiceContainer>(_ => container);

            return container;
        }
    }
}
