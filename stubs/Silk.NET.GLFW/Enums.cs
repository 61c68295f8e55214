// Stand-in for the Silk.NET.GLFW package, which no registry here serves: GLFW's constants with
// GLFW's own values, only those that the engine and its example use.
using System;

namespace Silk.NET.GLFW
{
    /// <summary>
    /// Only some of GLFW's keys are named here, unlike Silk.NET's Keys, which names all of them.
    /// </summary>
    public enum Keys
    {
        Unknown = -1,
        Space = 32,
        A = 65,
        C = 67,
        D = 68,
        S = 83,
        V = 86,
        W = 87,
        X = 88,
        Y = 89,
        Z = 90,
        Escape = 256,
        Enter = 257,
        Tab = 258,
        Backspace = 259,
        Insert = 260,
        Delete = 261,
        Right = 262,
        Left = 263,
        Down = 264,
        Up = 265,
        PageUp = 266,
        PageDown = 267,
        Home = 268,
        End = 269,
        ShiftLeft = 340,
        ControlLeft = 341,
        AltLeft = 342,
        SuperLeft = 343,
        ShiftRight = 344,
        ControlRight = 345,
        AltRight = 346,
        SuperRight = 347
    }

    public enum InputAction
    {
        Release = 0,
        Press = 1,
        Repeat = 2
    }

    /// <summary>
    /// Lacks the CapsLock and NumLock bits that GLFW and Silk.NET define.
    /// </summary>
    [Flags]
    public enum KeyModifiers
    {
        Shift = 0x1,
        Control = 0x2,
        Alt = 0x4,
        Super = 0x8
    }

    /// <summary>
    /// Lacks buttons 4 to 8, which Silk.NET names.
    /// </summary>
    public enum MouseButton
    {
        Left = 0,
        Right = 1,
        Middle = 2
    }

    public enum CursorShape
    {
        Arrow = 0x36001,
        IBeam = 0x36002,
        Hand = 0x36004,
        HResize = 0x36005,
        VResize = 0x36006
    }

    public enum CursorStateAttribute
    {
        Cursor = 0x33001
    }

    public enum CursorModeValue
    {
        CursorNormal = 0x34001,
        CursorHidden = 0x34002,
        CursorDisabled = 0x34003
    }

    public enum WindowHintBool
    {
        Focused = 0x20001,
        Visible = 0x20004,
        Decorated = 0x20005,
        Floating = 0x20007,
        FocusOnShow = 0x2000C,
        DoubleBuffer = 0x21010,
        OpenGlForwardCompat = 0x22006
    }

    public enum WindowHintInt
    {
        ContextVersionMajor = 0x22002,
        ContextVersionMinor = 0x22003
    }

    public enum WindowHintOpenGlProfile
    {
        OpenGlProfile = 0x22008
    }

    public enum OpenGlProfile
    {
        Any = 0,
        Core = 0x32001,
        Compat = 0x32002
    }

    public enum WindowAttributeGetter
    {
        Focused = 0x20001,
        Iconified = 0x20002,
        Hovered = 0x2000B
    }

    public enum ConnectedState
    {
        Connected = 0x40001,
        Disconnected = 0x40002
    }
}
