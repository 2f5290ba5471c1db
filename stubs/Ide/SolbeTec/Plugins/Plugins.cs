// IDE stand-in: named commands, the module interface and the plug-in manager's switches.
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Events;

namespace SolbeTec.Plugins
{
    public delegate void CommandCall_NoReturn();

    /// <summary>The IDE's registry of named commands.</summary>
    public static class Command
    {
        private static readonly Dictionary<string, Action<object[]>> Commands = new Dictionary<string, Action<object[]>>();

        /// <summary>Fired for every execute, before the command runs (the host uses it for triggers).</summary>
        public static readonly EventHook<Action<string, object[]>> OnExecute = new EventHook<Action<string, object[]>>();

        public static IReadOnlyList<string> Names
        {
            get { lock (Commands) return Commands.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList(); }
        }

        public static void add(CommandCall_NoReturn fn, string name, string args, string description)
        {
            add(name, _ => fn());
        }

        public static void add(string name, Action<object[]> fn)
        {
            lock (Commands)
                Commands[name] = fn;
        }

        /// <summary>Runs the named command; an unknown name is logged and ignored.</summary>
        public static void execute(string name, params object[] args)
        {
            OnExecute.Fire(h => h(name, args));
            Action<object[]> fn;
            lock (Commands)
                Commands.TryGetValue(name, out fn);
            if (fn != null)
                fn(args);
            else
                Console.Error.WriteLine("Command not found: " + name);
        }
    }

    public interface IProvideIDE
    {
        void Initialise(ModulePackage package);
    }

    public static class PluginManager
    {
        private static readonly HashSet<string> Disabled = new HashSet<string>();

        public static void DisablePlugin(string name, bool disable)
        {
            lock (Disabled)
                if (disable)
                    Disabled.Add(name);
                else
                    Disabled.Remove(name);
        }

        public static bool IsDisabled(string name)
        {
            lock (Disabled)
                return Disabled.Contains(name);
        }

        public static class ResourceEditorManager
        {
            /// <summary>Fired when a module asks to be deactivated (the host drops it from its modules).</summary>
            public static readonly EventHook<Action<Type, object>> OnDeactivateModule = new EventHook<Action<Type, object>>();

            public static void DeactivateModule(Type type, object module)
            {
                OnDeactivateModule.Fire(h => h(type, module));
            }
        }
    }
}
