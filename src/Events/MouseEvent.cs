/*
 * Defines two mouse input events, one for cursor movement carrying a position and one for wheel
 * scrolling carrying per-axis offsets. Each reports its EventType and the Mouse and Input
 * categories packed into one flags int, and gives a ToString for logging.
 */
namespace Akytos.Events;

/// <summary>
/// Raised when the cursor moves; the position is in window coordinates.
/// </summary>
public class MouseMovedEvent : Event
{
    public MouseMovedEvent(float x, float y)
    {
        this.X = x;
        this.Y = y;
    }

    public float X { get; }
    public float Y { get; }

    public override EventType EventType => EventType.MouseMoved;

    /// <summary>
    /// The categories are OR-ed before the cast, so testing for one category is a bitwise AND
    /// against this value.
    /// </summary>
    public override int CategoryFlags => (int)(
        EventCategory.Mouse |
        EventCategory.Input);

    public override string ToString()
    {
        return $"MouseMovedEvent: {X}, {Y}";
    }
}

public class MouseScrolledEvent : Event
{
    public MouseScrolledEvent(float xOffset, float yOffset)
    {
        this.XOffset = xOffset;
        this.YOffset = yOffset;
    }

    public float XOffset { get; }
    public float YOffset { get; }

    public override EventType EventType => EventType.MouseScrolled;

    public override int CategoryFlags => (int)(
        EventCategory.Mouse |
        EventCategory.Input);

    public override string ToString()
    {
        return $"MouseScrolledEvent: {XOffset}, {YOffset}";
    }
}
