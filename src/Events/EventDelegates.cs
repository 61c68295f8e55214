/*
 * A typed handler returns whether it handled the event.
 */
namespace Akytos.Events;

public delegate bool DispatchEvent<in TEvent>(TEvent e) where TEvent : Event;

internal delegate void OnEvent(Event e);
