/*
 * Keyboard events carry a key code. The abstract base sets their category flags, and each subclass
 * supplies its EventType and its own ToString text. Pressed events also record a repeat count.
 */
namespace Akytos.Events;

public abstract class KeyEvent : Event
{
    public KeyEvent(Key key)
    {
        this.KeyCode = key;
    }

    public Key KeyCode { get; }

    /// <summary>
    /// Keyboard 4 ORed with Input 2 gives 6 as the int value.
    /// </summary>
    public override int CategoryFlags => (int)(
        EventCategory.Keyboard | 
        EventCategory.Input);

    public override string ToString()
    {
        return $"KeyEvent: {KeyCode}";
    }
}

public class KeyPressedEvent : KeyEvent
{
    public KeyPressedEvent(Key key, int repeatCount) : base(key)
    {
        this.RepeatCount = repeatCount;
    }

    /// <summary>
    /// Kept exactly as passed to the constructor; its range is not checked here.
    /// </summary>
    public int RepeatCount { get; }

    public override EventType EventType => EventType.KeyPressed;

    public override string ToString()
    {
        return $"KeyPressedEvent: {KeyCode} ({RepeatCount} repeats)";
    }
}

public class KeyReleasedEvent : KeyEvent
{
    public KeyReleasedEvent(Key key) : base(key)
    {
        
    }

    public override EventType EventType => EventType.KeyReleased;

    public override string ToString()
    {
        return $"KeyReleasedEvent: {KeyCode}";
    }
}

public class KeyTypedEvent : KeyEvent
{
    public KeyTypedEvent(Key key) : base(key)
    {
        
    }

    public override EventType EventType => EventType.KeyTyped;
    public override string ToString()
    {
        return $"KeyTypedEvent: {KeyCode}";
    }
}
