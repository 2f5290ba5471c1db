// IDE stand-in: the IDE's static services (feature flags, project hooks, threads), module package, macros and debug output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SolbeTec.Core.Utils;
using SolbeTec.Events;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    public static partial class IDE
    {
        public static readonly EventHook<Action> OnProjectLoaded = new EventHook<Action>();
        public static readonly EventHook<Action> OnProjectClosed = new EventHook<Action>();

        public static UserInfo CurrentUser { get; set; } = new UserInfo();

        /// <summary>The thread that runs the host's frames (set by the host).</summary>
        public static Thread MainThread { get; set; }

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        private static int inputBlocks;

        public static bool IsInputBlocked => Volatile.Read(ref inputBlocks) > 0;

        public static Graphics.FontTTF Font => Graphics.FontTTF.Default;

        public static bool IsFeatureEnabled(string flag, bool defaultValue = false)
        {
            return string.IsNullOrEmpty(flag) || flag == "intellisense" || defaultValue;
        }

        public static void BlockInput() { Interlocked.Increment(ref inputBlocks); }

        public static void UnblockInput() { Interlocked.Decrement(ref inputBlocks); }

        public sealed class UserInfo
        {
            public List<string> GetAllRunnablePlatforms() => new List<string> { "Windows", "macOS", "Linux" };
        }
    }

    /// <summary>What the IDE hands a module in Initialise.</summary>
    public partial class ModulePackage
    {
        public WindowManager WindowManager { get; set; }

        public object[] Params { get; set; }

        /// <summary>Docks the window again where the saved layout in Params had it.</summary>
        public void RestoreDockState(Window window)
        {
            WindowManager.RestoreDockState(window, Params != null && Params.Length > 0 ? Params[0] as System.Xml.XmlNode : null);
        }
    }

    public static class MacroExpansion
    {
        public static readonly Dictionary<string, string> Values = new Dictionary<string, string>
        {
            ["project_dir"] = "",
            ["user_directory"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IdeStandIn").Replace('\\', '/'),
            ["current_skin"] = Path.Combine(AppContext.BaseDirectory, "Skins/Default").Replace('\\', '/'),
        };

        public static string Expand(string s)
        {
            lock (Values)
                foreach (var kv in Values)
                    s = s.Replace("${" + kv.Key + "}", kv.Value);
            return s;
        }
    }

    public static class YYDebug
    {
        public static void Assert(bool condition, string message)
        {
            if (!condition)
                Console.Error.WriteLine("Assert failed: " + message);
        }

        public static void PrintException(string title, Exception e)
        {
            Console.Error.WriteLine(title + ": " + e);
            StudioConsole.Record(eOutputStream.output, title + ": " + e.Message);
        }
    }
}
