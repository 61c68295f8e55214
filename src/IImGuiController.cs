/*
 * ImGui backend steps: setup, frame start, drawing draw data, shutdown.
 */
using ImGuiNET;

namespace Akytos;

public interface IImGuiController
{
    void Initialize();
    void NewFrame();
    void Render(ImDrawDataPtr drawData);
    void Shutdown();
}
