// IDE stand-in: named hotkeys and the shortcuts bound to them (the host presses hotkeys by name).
using System;
using System.Collections.Generic;
using SolbeTec.GUI;

namespace SolbeTec.KeyboardShortcuts
{
    public sealed class Hotkey
    {
        public Hotkey(string name) { Name = name; }

        public string Name { get; }
    }

    public interface IShortcutContext { }

    public abstract partial class Shortcut
    {
        protected Shortcut(Hotkey hotkey, Action action)
        {
            Hotkey = hotkey;
            Action = action;
        }

        public Hotkey Hotkey { get; }

        public Action Action { get; }
    }

    public partial class GlobalShortcut : Shortcut
    {
        public GlobalShortcut(Hotkey hotkey, Action action) : base(hotkey, action) { }

        public bool IsDeveloperOnly { get; set; }
    }

    public partial class ModuleShortcut : Shortcut
    {
        public ModuleShortcut(Hotkey hotkey, Action action, IShortcutContext context) : base(hotkey, action) { Context = context; }

        public IShortcutContext Context { get; }
    }

    public partial class GadgetShortcut : Shortcut
    {
        public GadgetShortcut(Hotkey hotkey, Action action, GUIBase gadget) : base(hotkey, action) { Gadget = gadget; }

        public GUIBase Gadget { get; }
    }

    public static class KeyboardShortcutManager
    {
        private static readonly Dictionary<string, Hotkey> Hotkeys = new Dictionary<string, Hotkey>();
        private static readonly List<Shortcut> Shortcuts = new List<Shortcut>();

        static KeyboardShortcutManager()
        {
            foreach (string name in new[] { "Copy", "Select All", "Enumerate References", "Find All References", "Rename Identifier",
                         "Do Nothing Reprint", "Show Diagnostics", "feather_lint_messages_show", "Open QuickFix Menu" })
                Hotkeys[name] = new Hotkey(name);
        }

        /// <summary>The hotkey of that name, or null when the IDE has none.</summary>
        public static Hotkey GetHotkeyByName(string name) => Hotkeys.TryGetValue(name, out Hotkey h) ? h : null;

        public static void RegisterShortcut(Shortcut shortcut)
        {
            lock (Shortcuts)
                Shortcuts.Add(shortcut);
        }

        public static bool UnregisterShortcut(Shortcut shortcut)
        {
            lock (Shortcuts)
                return Shortcuts.Remove(shortcut);
        }

        /// <summary>Runs the last registered shortcut of that hotkey (a gadget's only while the focus is in it); false when none is bound.</summary>
        public static bool Press(string hotkeyName)
        {
            Shortcut found;
            lock (Shortcuts)
                found = Shortcuts.FindLast(s => s.Hotkey.Name == hotkeyName
                    && (s is not GadgetShortcut g || WindowManager.Instance.ActiveGadget?.IsChildOf(g.Gadget) == true));
            found?.Action();
            return found != null;
        }
    }
}
