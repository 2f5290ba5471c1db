namespace DalroMex.Feather.Hotkeys
{
    /// <summary>
    /// A group of constants for referencing hotkeys & their names from code.
    /// </summary>
    public class HotkeyNames
    {

        /// <summary>
        /// These values are compiled into every assembly that references them, so changing one
        /// requires rebuilding those assemblies too.
        /// </summary>
        public const string DoNothingReprint = "Do Nothing Reprint";
        public const string EnumerateReferences = "Enumerate References";
        public const string FindAllReferences = "Find All References";
        public const string RenameIdentifier = "Rename Identifier";
        public const string ShowDiagnostics = "Show Diagnostics";

    }
}
