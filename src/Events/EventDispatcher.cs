/*
 * Runs a typed handler only when the event has that type; the handler's result overwrites Handled,
 * even an earlier true.
 */
namespace Akytos.Events;

public class EventDispatcher
{
    private readonly Event @event;
    public EventDispatcher(Event @event)
    {
        this.@event = @event;
    }

    public bool Dispatch<TEvent>(DispatchEvent<TEvent> function) where TEvent : Event
    {
        if (@event is not TEvent) return false;
        @event.Handled = function(@event as TEvent);
        return true;
    }
}
