// IDE stand-in: the host's part (loads the plug-in, creates its modules on triggers, runs commands and frames on the UI thread).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.App;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.Timers;

namespace SolbeTec.Host
{
    /// <summary>
    /// Loads a plug-in assembly as the IDE does: IPlugin entries whose "create" functions make modules when their trigger fires,
    /// [PluginFunction] methods of created modules as commands run on their trigger, IGutterPlugin classes for the code editor.
    /// Owns the UI thread: Frame runs ide_tick, posted continuations, timers and the window manager's frame.
    /// </summary>
    public sealed class PluginHost
    {
        private sealed record ModuleCommand(object Module, string Name, string Trigger, CommandCall_NoReturn Run);

        private readonly List<IPlugin> plugins = new List<IPlugin>();
        private readonly List<PluginFunction> creators = new List<PluginFunction>();
        private readonly List<object> modules = new List<object>();
        private readonly List<ModuleCommand> commands = new List<ModuleCommand>();
        private readonly Dictionary<string, Dictionary<string, XmlNode>> savedLayouts = new Dictionary<string, Dictionary<string, XmlNode>>();
        private readonly UiContext context = new UiContext();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private SynchronizationContext previousContext;
        private TimeSpan lastFrame;

        public TextWriter Output { get; private set; }
        public IReadOnlyList<object> Modules => modules.ToList();

        /// <summary>The command names registered from created modules, with their triggers.</summary>
        public IReadOnlyList<(string Name, string Trigger)> ModuleCommands => commands.Select(c => (c.Name, c.Trigger)).ToList();

        public void Start(string pluginAssemblyPath, TextWriter output, string userDirectory = null) =>
            Start(Assembly.LoadFrom(pluginAssemblyPath), output, userDirectory);

        public void Start(Assembly assembly, TextWriter output, string userDirectory = null)
        {
            Output = output;
            IDE.MainThread = Thread.CurrentThread;
            previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            if (userDirectory != null)
                lock (MacroExpansion.Values)
                    MacroExpansion.Values["user_directory"] = Path.GetFullPath(userDirectory).Replace('\\', '/').TrimEnd('/');
            PreferencesManager.Load();
            CodeEditorCommands.Register();
            Command.OnExecute.DoEveryTime((name, args) => FireTrigger(name));
            PluginManager.ResourceEditorManager.OnDeactivateModule.DoEveryTime((type, module) => DropModule(module));
            Command.add("open_search_output_panel", _ =>
                Output.WriteLine($"[search output panel: {StudioConsole.GetEntries(eOutputStream.search).Count} entries]"));
            Command.add("open_prefs_tree", args =>
                Output.WriteLine($"[preferences opened at {args.FirstOrDefault()} = {PreferencesManager.Get<string>(args.FirstOrDefault() as string)}]"));
            Command.add("show_diagnostics", _ => Output.WriteLine("[diagnostics panel of the second code editor shown]"));

            Type[] types = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToArray();
            foreach (Type t in types.Where(typeof(IGutterPlugin).IsAssignableFrom))
                TextEditorManager.RegisterGutterPlugin(t);
            foreach (Type t in types.Where(typeof(IPlugin).IsAssignableFrom))
            {
                var plugin = (IPlugin)Activator.CreateInstance(t);
                if (!IDE.IsFeatureEnabled(plugin.FeatureFlag))
                    continue;
                plugin.Initialise(out List<PluginFunction> functions);
                plugins.Add(plugin);
                foreach (PluginFunction f in functions.Where(f => f.Kind == "create"))
                {
                    creators.Add(f);
                    AddTriggerName(f.Trigger);
                }
            }
            FireTrigger("ide_loaded");
        }

        /// <summary>Creates the modules made by this trigger, then runs the module commands registered under it.</summary>
        public void FireTrigger(string trigger)
        {
            if (string.IsNullOrEmpty(trigger))
                return;
            foreach (PluginFunction f in creators.Where(f => f.Trigger == trigger).ToList())
                CreateModule(f);
            ModuleCommand[] due;
            lock (commands)
                due = commands.Where(c => c.Trigger == trigger).ToArray();
            foreach (ModuleCommand c in due)
                Guard(c.Name, () => c.Run());
        }

        private void CreateModule(PluginFunction f)
        {
            object module = Activator.CreateInstance(f.ModuleType);
            lock (modules)
                modules.Add(module);
            XmlNode layout = null;
            string dir = ProjectInfo.Current?.Directory;
            if (dir != null && savedLayouts.TryGetValue(dir, out var saved))
                saved.TryGetValue(f.Trigger, out layout);
            (module as IProvideIDE)?.Initialise(new ModulePackage
            {
                WindowManager = WindowManager.Instance,
                Params = layout != null ? new object[] { layout } : null
            });
            lock (modules)
                if (!modules.Contains(module))
                    return;
            foreach (MethodInfo m in f.ModuleType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                foreach (PluginFunction a in m.GetCustomAttributes<PluginFunction>().Where(a => a.Kind == "command"))
                {
                    lock (commands)
                    {
                        // A repeat module (e.g. a second LintMessageModule) leaves the commands with the first instance.
                        if (commands.Any(c => c.Name == a.Name))
                            continue;
                        var run = (CommandCall_NoReturn)Delegate.CreateDelegate(typeof(CommandCall_NoReturn), module, m);
                        commands.Add(new ModuleCommand(module, a.Name, a.Trigger, run));
                        Command.add(run, a.Name, "", a.Description);
                    }
                    AddTriggerName(a.Trigger);
                }
        }

        /// <summary>A trigger name becomes a command that does nothing itself, so executing it only fires the trigger.</summary>
        private static void AddTriggerName(string trigger)
        {
            if (!string.IsNullOrEmpty(trigger) && !Command.Names.Contains(trigger))
                Command.add(trigger, _ => { });
        }

        private void DropModule(object module)
        {
            lock (modules)
                modules.Remove(module);
            lock (commands)
                foreach (ModuleCommand c in commands.Where(c => c.Module == module).ToList())
                {
                    commands.Remove(c);
                    Command.add(c.Name, _ => Console.Error.WriteLine("Command not found: " + c.Name));
                }
        }

        private void Guard(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Output.WriteLine($"error in {what}: {e.GetType().Name}: {e.Message}");
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>One frame: ide_tick, the work posted to the UI thread, timers, then the window manager's frame (layout, rendering).</summary>
        public void Frame(TimeSpan dt)
        {
            FireTrigger("ide_tick");
            context.Pump(this);
            YoYoTimer.UpdateAll(dt);
            WindowManager.Instance.RunFrame(dt);
        }

        /// <summary>Runs n frames, about 10 ms apart, each with the real time elapsed since the previous one.</summary>
        public void Step(int n = 1)
        {
            for (int i = 0; i < n; i++)
            {
                Thread.Sleep(10);
                TimeSpan now = clock.Elapsed;
                Frame(now - lastFrame);
                lastFrame = now;
            }
        }

        /// <summary>Runs frames until nothing visible changed for quietMs and no posted work is left (at most maxMs); returns the frames run.</summary>
        public int RunUntilIdle(int quietMs = 400, int maxMs = 10000)
        {
            TimeSpan start = clock.Elapsed, quietSince = start;
            string last = null;
            int frames = 0;
            while ((clock.Elapsed - start).TotalMilliseconds < maxMs)
            {
                Step();
                frames++;
                string state = Snapshot();
                if (state != last || context.Pending > 0 || ThreadPool.PendingWorkItemCount > 0)
                {
                    last = state;
                    quietSince = clock.Elapsed;
                }
                else if ((clock.Elapsed - quietSince).TotalMilliseconds >= quietMs)
                    break;
            }
            return frames;
        }

        private static string Snapshot()
        {
            var wm = WindowManager.Instance;
            string progress;
            lock (wm.ProgressBars)
                progress = string.Join(",", wm.ProgressBars.Select(p => p.Key + p.Value));
            return string.Join("\n", Renderer.For(null)) + progress + wm.Windows.Count + wm.ActiveGadget?.GetHashCode()
                + StudioConsole.GetEntries(eOutputStream.output).Count + StudioConsole.GetEntries(eOutputStream.search).Count;
        }

        /// <summary>Opens the project folder (IDE.OnProjectLoaded fires) and runs until the plug-in is idle.</summary>
        public ProjectInfo OpenProject(string folder)
        {
            if (ProjectInfo.Current != null)
                CloseProject();
            ProjectInfo project = ProjectInfo.Open(folder);
            RunUntilIdle();
            return project;
        }

        /// <summary>Saves the project layout (handed back to modules created again for this project), then closes the project.</summary>
        public void CloseProject()
        {
            ProjectInfo project = ProjectInfo.Current;
            if (project == null)
                return;
            savedLayouts[project.Directory] = ProjectLayout.SaveAll();
            project.Close();
            RunUntilIdle();
        }

        /// <summary>Closes the project, disposes the modules and unloads the plug-ins.</summary>
        public void Exit()
        {
            CloseProject();
            foreach (object module in Modules)
                Guard(module.GetType().Name + ".Dispose", () => (module as IDisposable)?.Dispose());
            foreach (IPlugin plugin in plugins)
                Guard(plugin.Name + ".Unload", plugin.Unload);
            lock (modules)
                modules.Clear();
            plugins.Clear();
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        /// <summary>The UI thread's context: posted continuations wait in a queue that each frame pumps.</summary>
        private sealed class UiContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public int Pending => queue.Count;

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IDE.IsMainThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                queue.Enqueue((s =>
                {
                    try { d(s); }
                    finally { done.Set(); }
                }, state));
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was queued before the call (work posted meanwhile waits for the next frame).</summary>
            public void Pump(PluginHost host)
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                    host.Guard("posted work", () => item.Callback(item.State));
            }
        }
    }
}
