/*
 * Receives events and per-step updates that carry a Timestep.
 */
using Akytos.Events;

namespace Akytos;

public interface IGameInstance
{
    void OnEvent(Event e);
    void OnUpdate(Timestep step);
}
