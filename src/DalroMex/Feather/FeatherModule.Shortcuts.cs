/*
 * Turns a hotkey and an action into a global keyboard shortcut and registers it with the shortcut
 * manager. If either input is missing, it logs an error and returns null, so callers can filter
 * out failed entries.
 */
using JetBrains.Annotations;
using SolbeTec.Core.Utils;
using SolbeTec.KeyboardShortcuts;

namespace DalroMex.Feather
{
    partial class FeatherModule
    {
        private const string HOTKEY_ENUMERATE_REFERENCES = "Enumerate References";
        private const string HOTKEY_FIND_ALL_REFERENCES = "Find All References";
        private const string HOTKEY_RENAME_IDENTIFIER = "Rename Identifier";

        /// <summary>
        /// Makes a shortcut from a hotkey 
        /// </summary> 
        [CanBeNull]
        internal static Shortcut MakeShortcut([CanBeNull] Hotkey hotkey, [CanBeNull] System.Action action, string hotkeyName,
            bool isDeveloper = false)
        {
            if (hotkey is null)
            {
                Log.WriteLine(eLog.YY_LOG_ERROR,
                    $"Error registering shortcut '{hotkeyName}' in {nameof(FeatherModule)} - Hotkey not found");
                return null;
            }

            if (action is null)
            {
                Log.WriteLine(eLog.YY_LOG_ERROR,
                    $"Error registering shortcut '{hotkeyName}' in {nameof(FeatherModule)} - Action is required");
                return null;
            }

            // Registration happens only after both checks pass, so a null result means nothing was
            // registered and there is nothing to unregister later.
            var shortcut = new GlobalShortcut(hotkey, action)
            {
                IsDeveloperOnly = isDeveloper
            };
            KeyboardShortcutManager.RegisterShortcut(shortcut);

            return shortcut;
        }
    }
}
