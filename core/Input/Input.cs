using System.Collections.Generic;

namespace VectorEditor.Core.Input
{
    /// <summary>
    /// Keys as the tools see them. The platform reports either Command or Control as Control, and
    /// either Shift key as Shift, so Command and ShiftKey name the same keys.
    /// </summary>
    public enum Keys
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        N0, N1, N2, N3, N4, N5, N6, N7, N8, N9,
        Enter,
        Tab,
        Space,
        Backspace,
        Escape,
        Control,
        Shift,
        Alt,
        Home,
        PageUp,
        Delete,
        End,
        PageDown,
        Left,
        Right,
        Down,
        Up,
        Command = Control,
        ShiftKey = Shift
    }

    public enum MouseButton
    {
        Left,
        Right,
        Middle
    }

    public enum MouseCursorType
    {
        Arrow,
        OpenHand,
        ClosedHand,
        IBeam,
        ResizeLeftRight,
        ResizeUpDown,
        ResizeNESW,
        ResizeNWSE,
        Rotate
    }

    /// <summary>
    /// The keys held down right now, recorded by the platform before the tools see each key.
    /// </summary>
    public class KeyboardState
    {
        private readonly HashSet<Keys> down = new HashSet<Keys>();

        public void KeyDown(Keys key) => down.Add(key);

        public void KeyUp(Keys key) => down.Remove(key);

        public bool IsKeyDown(Keys key) => down.Contains(key);

        public void Reset() => down.Clear();
    }

    /// <summary>
    /// The mouse buttons held down right now.
    /// </summary>
    public class MouseState
    {
        private readonly HashSet<MouseButton> down = new HashSet<MouseButton>();

        public void ButtonDown(MouseButton b) => down.Add(b);

        public void ButtonUp(MouseButton b) => down.Remove(b);

        public bool IsButtonDown(MouseButton b) => down.Contains(b);
    }
}
