// IDE stand-in: the platform's key codes, modifier flags and key state.
using System;
using System.Collections.Generic;

namespace Core.CoreOS.Input
{
    public enum Key
    {
        None = 0,
        BACKSPACE = 8,
        TAB = 9,
        RETURN = 13,
        Escape = 27,
        ESCAPE = Escape,
        kVK_Escape = Escape,
        SPACE = 32,
        PAGEUP = 33, PAGEDOWN, END, HOME, LEFT, UP, RIGHT, DOWN,
        DELETE = 46,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LEFTSHIFT = 160, RIGHTSHIFT, LeftControl, RightControl, LEFTALT, RIGHTALT,
    }

    [Flags]
    public enum KeyModifiers
    {
        None = 0,
        LeftShift = 1,
        RightShift = 2,
        LeftControl = 4,
        RightControl = 8,
        LeftAlt = 16,
        RightAlt = 32,
    }

    /// <summary>Which keys are held; the host sets them (KeyboardManager.SetKeyDown).</summary>
    public static class KeyboardManager
    {
        private static readonly HashSet<Key> down = new HashSet<Key>();

        public static bool IsKeyDown(Key key)
        {
            lock (down)
                return down.Contains(key);
        }

        public static void SetKeyDown(Key key, bool isDown)
        {
            lock (down)
            {
                if (isDown)
                    down.Add(key);
                else
                    down.Remove(key);
            }
        }
    }
}
