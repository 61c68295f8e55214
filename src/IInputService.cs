/*
 * Polls keyboard and mouse state; MouseButton values 0 to 2 name left, right and middle.
 */
using System.Numerics;

namespace Akytos;

public enum MouseButton
{
    Left = 0,
    Right = 1,
    Middle = 2,
}

public interface IInputService
{
    Vector2 MousePosition { get; }

    bool GetKeyPressed(Key key);
    bool GetKeyReleased(Key key);
    bool GetMouseButton(MouseButton mouseButton);
}
