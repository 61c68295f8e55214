/*
 * Mouse button events hold the button that changed. The abstract base sets their category flags to
 * 26, from Mouse 8, MouseButton 16 and Input 2. The pressed and released subclasses differ only in
 * EventType and ToString text, so code that tells them apart can check either the type or
 * EventType.
 */
namespace Akytos.Events;

public abstract class MouseButtonEvent : Event
{
    public MouseButtonEvent(MouseButton button)
    {
        this.MouseButton = button;
    }
    public MouseButton MouseButton { get; }
    /// <summary>
    /// Mouse button events report Mouse, MouseButton and Input.
    /// </summary>
    public override int CategoryFlags => (int)(
        EventCategory.Mouse |
        EventCategory.MouseButton |
        EventCategory.Input);
}

public class MouseButtonPressedEvent : MouseButtonEvent
{
    public MouseButtonPressedEvent(MouseButton button) : base(button) { }

    public override EventType EventType => EventType.MouseButtonPressed;

    public override string ToString()
    {
        return $"MouseButtonPressedEvent: {MouseButton}";
    }
}

public class MouseButtonReleasedEvent : MouseButtonEvent
{
    public MouseButtonReleasedEvent(MouseButton button) : base(button) { }

    public override EventType EventType => EventType.MouseButtonReleased;
    public override string ToString()
    {
        return $"MouseButtonReleasedEvent: {MouseButton}";
    }
}
