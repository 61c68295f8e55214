namespace Akytos.Events;

public enum EventType
{
    /// <summary>
    /// None is zero; the members after it number upward in declared order, so inserting one shifts
    /// every later value.
    /// </summary>
    None = 0,
    // Window events
    WindowClose, 
    WindowResize, 
    WindowFocus, 
    WindowLostFocus, 
    WindowMoved, 
    // App events
    AppTick, 
    AppUpdate, 
    AppRender, 
    // Key events
    KeyPressed, 
    KeyReleased, 
    KeyTyped, 
    // Mouse button events
    MouseButtonPressed, 
    MouseButtonReleased, 
    MouseMoved, 
    MouseScrolled, 
}
