/*
 * A layer is a game instance with a name, attach, detach and ImGui hooks. The stack pushes and
 * pops layers and overlays by instance or by type.
 */
using Akytos.Events;

namespace Akytos;

public interface ILayer : IGameInstance
{
    string Name { get; }

    void OnAttach();
    void OnDetach();
    void OnImGui();
}

internal interface ILayerStack
{
    void PushLayer(ILayer layer);
    void PushLayer<T>() where T : ILayer;
    void PushOverlay(ILayer overlay);
    void PushOverlay<T>() where T : ILayer;
    void PopLayer(ILayer layer);
    void PopLayer<T>() where T : ILayer;
    void PopOverlay(ILayer overlay);
    void PopOverlay<T>() where T : ILayer;
}
