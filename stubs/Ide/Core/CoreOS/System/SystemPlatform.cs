// IDE stand-in: the platform's global keyboard event (every key press, before the focused gadget sees it).
using Core.CoreOS.Input;

namespace Core.CoreOS.System
{
    public delegate void KeyboardDownHandler(int window, KeyModifiers mod, uint scancode, Key sym, bool isRepeat, uint unicode);

    public static class SystemPlatform
    {
        public static event KeyboardDownHandler OnKeyboardDown;

        public static void RaiseKeyboardDown(KeyModifiers mod, Key key, uint unicode = 0) => OnKeyboardDown?.Invoke(0, mod, (uint)key, key, false, unicode);
    }
}
