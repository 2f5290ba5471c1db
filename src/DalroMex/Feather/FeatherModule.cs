/*
 * Connects a background code-analysis engine to the IDE. Initialise loads settings, hooks IDE,
 * editor, preference and language-spec events, and registers shortcuts. When a project opens with
 * the feature enabled, a project model is built and a background thread starts; it blocks on an
 * auto-reset event, runs any full parse handed over by the tick command, then drains a queue of
 * per-context parses. Edits restart a debounce timer whose elapse queues the edited context.
 * Closing clears Project and wakes the thread so its loop ends, then notifies listeners; shortcut
 * commands resolve the variable under the cursor.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CorePlugins.Attributes;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor2;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Plugins.MiscPlugins.Feather.Utility;
using DalroMex.CodeCompose;
using DalroMex.Feather;
using DalroMex.Feather.Config;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.Rule.Rewriting;
using DalroMex.Feather.GUI;
using DalroMex.Feather.GUI.Gadgets;
using DalroMex.Feather.GUI.Gutter;
using DalroMex.Feather.GUI.Intellisense;
using DalroMex.Feather.GUI.Windows;
using DalroMex.Feather.GML;
using DalroMex.Feather.Message;
using SolbeTec.Resources;
using SolbeTec.Runtime;
using System.Collections.Generic;
using YYCodeEditor;
using YYCodeEditor.Models;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.Utility;
using DalroMex.Feather.GML.Rewriting;
using SolbeTec.GUI;
using SolbeTec.Utils.SearchReplace;
using System.Linq;
using SolbeTec.TextEditor;
using SolbeTec.Timers;
using Feather.Ui;

namespace DalroMex.Feather;

[Module("Feather", "")]
public sealed partial class FeatherModule : IFeatherRuntime, IProvideIDE, IDisposable, IShortcutContext
{
    /// <summary>
    /// Assigned in Initialise once the package is known not to be null.
    /// </summary>
    public static FeatherModule Instance { get; private set; }

    public delegate void ProjectLoadedDelegate();

    public delegate void ProjectClosedDelegate();
    /// <summary>
    /// Raised through the UI dispatcher in OpenFeatherProject, just before the parse queue, event
    /// and background thread are created.
    /// </summary>
    public event ProjectLoadedDelegate OnProjectLoaded;
    /// <summary>
    /// Raised through the UI dispatcher after Project is cleared and the background thread has
    /// stopped.
    /// </summary>
    public event ProjectClosedDelegate OnProjectClosed;

    /// <summary>
    /// Holds the same package as Package; both are assigned in Initialise.
    /// </summary>
    public ModulePackage  Ide            { get; private set; }

    public IntellisenseManager Intellisense { get; private set; }
    public FeatherProject Project      { get; private set; }

    public FeatherSettings Settings { get; set; }

    IFeatherSettings IFeatherRuntime.Settings => Settings;

    public ModulePackage Package { get; private set; }

    /// <summary>
    /// True only while the intellisense feature is on, settings enable it, the language spec is
    /// valid and the other text editor panel is off; the Options handler in Initialise reopens or
    /// closes the project when that panel is toggled.
    /// </summary>
    public bool IsEnabled =>
        IDE.IsFeatureEnabled("intellisense") && Settings.Enabled && LanguageSpec.Spec.IsValidSpec &&
        !TextEditorPanel.IsEnabled;

    public IFeatherRewriteEngine Rewriter { get; } = new RewriteEngine();

    /// <summary>
    /// The thread, queue and event are created together in OpenFeatherProject and nulled together
    /// by the thread when its loop ends; a null parseQueue makes ParseContext, ParseProject and
    /// Tick return early.
    /// </summary>
    private System.Threading.Thread bgThread;
    private System.Collections.Concurrent.ConcurrentQueue<ResourceContext> parseQueue;
    private AutoResetEvent bgSemaphore;

    /// <summary>
    /// Full-parse request handed to the background thread: null means none, otherwise the value is
    /// passed to Project.Parse. Tick copies it from requestReparseProject and the thread clears it
    /// before parsing.
    /// </summary>
    private bool? reparseProject;
    /// <summary>
    /// Debounce timer for edits: HandleOnDocumentChanged stores the edited view in Tag and resets
    /// and starts it, and the elapse handler queues that view's context.
    /// </summary>
    private YoYoTimer liveParseTimer;
    /// <summary>
    /// Set by ParseProject and held until the next tick, so several requests between ticks become
    /// one full parse using the last mandatory value.
    /// </summary>
    private bool? requestReparseProject;

    /// <summary>
    ///     The current shortcuts
    /// </summary>
    private Shortcut[] m_shortcuts;

    /// <inheritdoc />
    public void Initialise(ModulePackage ide)
    {
        // A null package throws before Instance or any handler is set up.
        Package = ide ?? throw new ArgumentNullException("ide");
        Instance = this;

        Ide = ide;

        // Initialize our gateway to FeatherRuntime as soon as possible
        FeatherRuntime.Initialize(this);
        UiDispatcher.Initialize();

        DocumentHandler.AddActivator(ActiveDocumentHandler.TryCreate);
        DocumentHandler.AddActivator(InactiveDocumentHandler.TryCreate);

        // By default the soft gutter plugin is enabled which causes the syntax checker to fail as the gutter widths are mismatched.
        // This code disables it
        Settings = FeatherSettings.LoadFromPreferences();
        Settings.OnChange += FeatherSettings_OnChange;
        if (Settings.Enabled)
        {
            DisableYoYoSyntaxErrors(true);
        }
        
        // Only changes to runtime feed preferences cause a resync; see
        // PreferencesManager_OnChange.
        PreferencesManager.OnChange.DoEveryTime(PreferencesManager_OnChange);
        
        SyncLanguageSpecWithRuntime();

        Intellisense = new IntellisenseManager();
        Intellisense.Initialize();

        // The delay comes from settings and is updated when DocumentParseDelayMs changes.
        liveParseTimer = new YoYoTimer(false, Settings.DocumentParseDelayMs);
        liveParseTimer.OnElapse.DoEveryTime(() =>
        {
            var doc = (liveParseTimer.Tag as DocumentView)?.GetDocument();
            if (doc != null)
            {
                // The subresource takes precedence over the resource as the context key, as in the
                // other lookups in this module.
                var context = Project?.Contexts[doc.Subresource ?? doc.Resource];
                if (context != null)
                {
                    ParseContext(context);
                }

                // Clearing Tag means a later elapse with no new edit finds no document and parses
                // nothing.
                liveParseTimer.Tag = null;
            }
        });

        // Only shortcuts whose hotkey and action exist are kept; Dispose unregisters this array.
        m_shortcuts = AddShortcuts();

        // Project lifetime follows the IDE's project events; each newly added document also gets
        // change tracking and an immediate parse if the project has a context for it.
        IDE.OnProjectLoaded.DoEveryTime(IDE_OnProjectLoaded);
        IDE.OnProjectClosed.DoEveryTime(IDE_OnProjectClosed);
        TextEditorManager.TheCodeEditor.OnDocumentAdded.DoEveryTime(HandleOnDocumentAdded);

        LanguageSpec.OnSpecChanged += Feather_OnSpecChanged;
        CodePublisher.OnParseFile.DoEveryTime(CodePublisher_OnParse);

        // When the other code editor's enabled option is among the changed keys, the project is
        // opened or closed to match IsEnabled and the diagnostics view is shown or the lint window
        // closed.
        TextEditorPanel.Options.OnChange.DoEveryTime(_ =>
        {
            if (_.Contains("cloud.Code Editor 2.Enabled"))
            {
                if (IsEnabled)
                {
                    IDE_OnProjectLoaded();
                    Command.execute("show_diagnostics");
                }
                else
                {
                    IDE_OnProjectClosed();
                    LintMessageModule.Instance?.Close();
                }
            }
        });
    }

    /// <summary>
    /// Resyncs only when at least one changed key starts with the runtime feed prefix; an empty
    /// list returns early.
    /// </summary>
    private void PreferencesManager_OnChange(List<string> changed)
    {
        if (!changed.Any(x => x.StartsWith("machine.Runtime Feeds")))
        {
            return;
        }
        
        SyncLanguageSpecWithRuntime();
    }

    /// <summary>
    /// Passes the active runtime's install folder and version plus the current user's runnable
    /// platforms to the language spec.
    /// </summary>
    private void SyncLanguageSpecWithRuntime()
    {
        var runnablePlatforms = IDE.CurrentUser.GetAllRunnablePlatforms();
        var runtimeEntry = RuntimeEntry.Active;
        LanguageSpec.SyncLanguageSpecWithRuntime(runtimeEntry.InstallFolder, runtimeEntry.Version, runnablePlatforms);
    }

    /// <summary>
    /// Body of the background thread. While a project exists it refreshes the lint UI, blocks on
    /// the event, runs any full parse set by Tick, then parses queued contexts in FIFO order.
    /// Exceptions in an iteration are swallowed and the loop continues. Once Project is null the
    /// loop ends and the thread clears its own fields, which DelayUntilBgThreadTerminated polls
    /// for.
    /// </summary>
    private void HandleParseQueue()
    {
        while (Project != null)
        {
            try
            {
                LintMessageModule.Instance.RefreshUi();

                // Several Set calls before this wait still give one pass, which drains the whole
                // queue anyway.
                bgSemaphore.WaitOne();
                // Copied to a local so a concurrent Tick writing the field cannot change the value
                // used below.
                var isMandatory = reparseProject;
                if (isMandatory != null)
                {
                    // A full project parse covers every queued context, so those entries are
                    // dropped rather than parsed twice; what is asked for during the parse stays.
                    parseQueue.Clear();
                    reparseProject = null;
                    Project.Parse(isMandatory.Value);
                }

                // Contexts queued while the full parse ran are handled here in the same pass.
                while (parseQueue.TryDequeue(out var parseContext))
                {
                    HandleParseQueue_ParseContext(parseContext);
                }
            }
            catch
            {
            }
        }

        // Reached after CloseFeatherProject nulls Project and signals the event; the cleared
        // fields mark the thread as gone.
        bgThread      = null;
        bgSemaphore   = null;
        parseQueue    = null;
    }

    /// <summary>
    /// Closing waits for the old thread to end before a new project, queue and thread are created.
    /// </summary>
    public async Task ReloadFeatherProject()
    {
        await CloseFeatherProject();
        await OpenFeatherProject();
    }

    private async Task OpenFeatherProject()
    {
        // The fields below are replaced, so a thread from an earlier project must have ended
        // first.
        await DelayUntilBgThreadTerminated();

        var timer = Stopwatch.StartNew();
        
        InactiveDocumentHandler.ProjectDirectory = MacroExpansion.Expand("${project_dir}");
        // When disabled, Project stays null and the lint window is closed instead.
        Project = IsEnabled ? await FeatherProject.FromCurrentProject() : null;
        
        if(Project == null)
        {
            LintMessageModule.Instance?.Close();
        }
        else
        {
            // The lint messages are refreshed after each context parse, and the lint UI after a
            // full parse.
            Project.OnContextParsed += (_) =>
            {
                LintMessageModule.Instance.Refresh();
            };

            Project.OnParseAllComplete += (s) =>
            {
                LintMessageModule.Instance.RefreshUi();
            };
        
        
            // The queue, event and thread are created inside this dispatched callback after
            // OnProjectLoaded listeners run; until then parseQueue is null and ParseContext and
            // ParseProject do nothing.
            UiDispatcher.Invoke(() =>
            {
                Command.execute("feather_lint_messages_show");
                LintMessageModule.Instance.Refresh();
                LintMessageModule.Instance.RefreshUi();

                OnProjectLoaded?.Invoke();
                
                // Reset so a value left from an earlier project does not trigger a full parse on
                // the first wake.
                reparseProject = null;
                parseQueue     = new ConcurrentQueue<ResourceContext>();
                bgSemaphore    = new AutoResetEvent(false);
                // A background thread does not keep the process alive if the IDE exits while it
                // waits on the event.
                bgThread       = new Thread(HandleParseQueue)
                {
                    IsBackground = true
                };
                bgThread.Start();

                timer.Stop();
                // The reported time runs from the start of the method, so it includes waiting for
                // an old thread and building the project.
                StudioConsole.WriteLine("Feather finished analyzing project in {0}ms", timer.ElapsedMilliseconds);
            });
        }
    }
    
    /// <summary>
    /// Returns at once without a project. Otherwise Project is nulled before waiting, because the
    /// background loop runs only while Project is not null; the wait then wakes the thread so it
    /// sees the null and exits.
    /// </summary>
    private async Task CloseFeatherProject()
    {
        if (Project == null)
        {
            return;
        }

        InactiveDocumentHandler.ProjectDirectory = null;
        Project.Close();
        Project = null;
        
        await DelayUntilBgThreadTerminated();
        LintMessageModule.Instance.Refresh();
        
        UiDispatcher.Invoke(() =>
        {
            OnProjectClosed?.Invoke();
        });
    }
    
    /// <summary>
    /// Clears pending work so the woken thread has nothing to parse, signals the event, then polls
    /// every millisecond until the thread has stopped or cleared bgThread. The thread ends only
    /// when HandleParseQueue finds Project null.
    /// </summary>
    private async Task DelayUntilBgThreadTerminated()
    {
        if (bgThread != null && bgThread.IsAlive)
        {
            reparseProject = null;
            parseQueue.Clear();
            bgSemaphore.Set();
        
            while (bgThread != null && bgThread.IsAlive)
            {
                await Task.Delay(1);
            }
            
            LintMessageModule.Instance.RefreshUi();
        }
    }
    
    /// <summary>
    /// An async void event handler: an exception while opening is printed here and followed by a
    /// close, leaving the module without a project.
    /// </summary>
    private async void IDE_OnProjectLoaded()
    {
        if (!IsEnabled)
        {
            return;
        }
        
        Command.execute("feather_lint_messages_initialized");
        try
        {
            await OpenFeatherProject();
        }
        catch (Exception e)
        {
            YYDebug.PrintException("Feather Init Exception", e);
            await CloseFeatherProject();
        }
    }

    private async void IDE_OnProjectClosed()
    {
        await CloseFeatherProject();
    }

    /// <summary>
    /// Subscribes to changes of each added document and, if the open project has a context for it,
    /// queues that context for parsing at once.
    /// </summary>
    private void HandleOnDocumentAdded(Document doc)
    {
        doc.OnDocumentChanged.DoEveryTime(HandleOnDocumentChanged);

        var ctx = Project?.Contexts[doc.Subresource ?? doc.Resource];
        if (ctx != null)
        {
            ParseContext(ctx);
        }
    }

    /// <summary>
    /// Sorts changed keys into three levels: reload (enabled flag or strict types), mandatory full
    /// reparse (severity or naming rules) and UI refresh (highlighting). A reload supersedes the
    /// other two, and a reparse also implies a refresh. Example: Naming Rules plus Highlighting
    /// gives one ParseProject(true) and one refresh; adding Enabled to that set gives only the
    /// reload.
    /// </summary>
    private async void FeatherSettings_OnChange(object sender, IReadOnlyList<string> changed)
    {
        var reformatProject = false;
        // This local has the same name as the field but is separate from it; only the local is
        // used in this method.
        var reparseProject  = false;
        var refreshProject  = false;
        foreach (var key in changed)
        {
            reformatProject = reformatProject ||
                              key.Contains("cloud.Feather Settings.Message Severity") ||
                              key.Contains("cloud.Feather Settings.Naming Rules");
            reparseProject = reparseProject ||
                             key.Contains("cloud.Feather Settings.Enabled") ||
                             key == "cloud.Feather Settings.UseStrictTypes";
            refreshProject = refreshProject ||
                             key.Contains("cloud.Feather Settings.Highlighting");

            switch(key)
            {
                case "cloud.Feather Settings.DocumentParseDelayMs":
                    liveParseTimer.Duration = Settings.DocumentParseDelayMs;
                    break;
                
                case "cloud.Feather Settings.Enabled":
                    // Built-in syntax errors are turned off when the feature is enabled and back
                    // on when it is disabled.
                    DisableYoYoSyntaxErrors(Settings.Enabled);
                    break;
            }
        }

        if (reparseProject)
        {
            // Runs the lint initialisation command when the feature is on, an IDE project is open
            // and no lint module exists yet, as IDE_OnProjectLoaded does before opening.
            if(IsEnabled && ProjectInfo.Current != null && LintMessageModule.Instance == null)
            {
                Command.execute("feather_lint_messages_initialized");
            }

            try
            {
                await ReloadFeatherProject();
            }
            catch (Exception e)
            {
                StudioConsole.WriteLine("Error in FeatherProject.Parse: " + e);
            }

            // The reload rebuilt the project, so no separate reparse or refresh follows.
            reformatProject = false;
            refreshProject  = false;
        }

        if (Project != null && reformatProject)
        {
            // Only records the request; the parse itself starts at the next tick.
            ParseProject(true);
            refreshProject = true;
        }

        if (Project != null && refreshProject)
        {
            LintMessageModule.Instance.Refresh();
            MessageHighlighter.Refresh(true);
        }
    }

    /// <summary>
    /// A changed language spec requests a mandatory full parse, which runs at the next tick.
    /// </summary>
    private void Feather_OnSpecChanged(object sender, EventArgs e) { ParseProject(true); }

    /// <summary>
    /// Ignores resources the project has no context for; otherwise removes the resource from
    /// FileCache before queueing its context.
    /// </summary>
    private void CodePublisher_OnParse(ResourceBase resource, string filename)
    {
        var context = Project?.Contexts[resource];
        if (context == null)
        {
            return;
        }

        FileCache.Remove(resource);
        ParseContext(context);
    }

    private void HandleOnCursorMoved(DocumentView docView, CursorMovedArgs args)
    {
        if (docView is null || args is null)
        {
            return;
        }

        MessageHighlighter.HandleOnCursorMoved(docView, args);
    }

    private void HandleOnSelectionChanged(DocumentView docView)
    {
        if (docView is null)
        {
            return;
        }

        MessageHighlighter.HandleOnSelectionChanged(docView);
    }

    /// <summary>
    /// Runs on every change of the view, so each handler is removed before being added to keep one
    /// subscription per view.
    /// </summary>
    private void HandleOnDocumentChanged(DocumentView docView)
    {
        if (docView is null)
        {
            return;
        }

        docView.OnCursorMoved.Remove(HandleOnCursorMoved);
        docView.OnCursorMoved.DoEveryTime(HandleOnCursorMoved);
        docView.OnSelectionChanged.Remove(HandleOnSelectionChanged);
        docView.OnSelectionChanged.DoEveryTime(HandleOnSelectionChanged);

        // Only the view stored last is parsed when the timer elapses.
        liveParseTimer.Tag = docView;
        liveParseTimer.Reset();
        liveParseTimer.Start();
    }

    /// <summary>
    /// Runs on the IDE tick. It hands a pending full-parse request to the thread, wakes it and
    /// clears the request, so full parses run at most once per tick however often ParseProject was
    /// called.
    /// </summary>
    [PluginFunction("feather_tick", "ide_tick", "Feather tick for project parsing", "command")]
    public void Tick()
    {
        if (Project == null || parseQueue == null || requestReparseProject == null)
        {
            return;
        }

        reparseProject        = requestReparseProject;
        bgSemaphore.Set();
        
        requestReparseProject = null;
    }
    
    /// <summary>
    /// Ignored without a project or queue; otherwise it overwrites any pending request, so the last
    /// mandatory value wins.
    /// </summary>
    public void ParseProject(bool mandatory)
    {
        if (Project == null || parseQueue == null)
        {
            return;
        }

        requestReparseProject = mandatory;
    }

    /// <summary>
    /// A null context throws even without a project; without a queue the call is dropped. A context
    /// already waiting is not added twice, but the event is set either way.
    /// </summary>
    public void ParseContext(ResourceContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (parseQueue == null)
        {
            return;
        }

        if (!parseQueue.Contains(context))
        {
            parseQueue.Enqueue(context);
        }

        bgSemaphore.Set();
    }

    /// <summary>
    /// Runs on the background thread. Collects the context and every function nested in it at any
    /// depth using an explicit stack, then registers them as dependencies. It parses contexts in
    /// the resolved order, capped at 100 for DynamicParent contexts, and parses the context itself
    /// afterwards if the order left it out. Example: an order of 150 entries under a DynamicParent
    /// runs the first 100, then the context if it was not among them.
    /// </summary>
    private void HandleParseQueue_ParseContext(ResourceContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        var contextsToAdd = new List<ResourceContext> { context };
        Project.Contexts.Rediscover(contextsToAdd);

        // Add all nested functions from this context
        {
            var contextStack = new Stack<ResourceContext>();
            contextStack.Push(context);
            while (contextStack.Count > 0)
            {
                var ctx = contextStack.Pop();
                foreach (var contextFunc in ctx.Meta.Functions)
                {
                    contextsToAdd.Add(contextFunc);
                    contextStack.Push(contextFunc);
                }
            }
        }

        Project.Dependencies.AddRange(contextsToAdd);
        var orderOfParses      = Project.Dependencies.ResolveDependencyOrderFor(context);
        var orderOfParsesLimit = context.Type == ContextType.DynamicParent ? 100 : int.MaxValue;

        var parsedMainContext  = false;
        for (var i = 0; i < orderOfParses.Count && i < orderOfParsesLimit; ++i)
        {
            var provider = orderOfParses[i];
            // Each provider is parsed with true even if a parse earlier in this loop already
            // covered it.
            provider.Parse(true);
            parsedMainContext = parsedMainContext || provider == context;
        }

        if (!parsedMainContext)
        {
            context.Parse(true);
        }

        LintMessageModule.Instance.Refresh();
    }

    /// <summary>
    /// Marshals to the UI dispatcher: progress of 1 or more completes the bar, lower values update
    /// it. A null title uses the default key, so updates and completion address the same bar; for
    /// example, 0.5 updates and 1.0 completes.
    /// </summary>
    public void SetAnalysisProgress(float progress, string title)
    {
        UiDispatcher.Invoke(() =>
        {
            if(progress >= 1)
            {
                Ide.WindowManager.CompleteProgressBar(title != null ? title : "Feather_ParseProject");
            }
            else
            {
                Ide.WindowManager.UpdateProgressBar(title != null ? title : "Feather_ParseProject", progress);
            }
        });
    }

    /// <summary>
    /// A missing step gives null: no document window, no active tab, or a tab that is not a text
    /// editor panel. The shortcut commands treat null as nothing to do.
    /// </summary>
    private DocumentView GetActiveDocumentView()
    {
        return ((Ide.WindowManager.ActiveWindow as DocumentWindow)
            ?.GetActiveTabControl()
            ?.ActiveTab?.TabPanel as SolbeTec.GUI.Gadgets.TextEditor.TextEditorPanel)
            ?.DocumentView;
    }

    #region Shortcuts

    /// <summary>
    /// Each hotkey is looked up by name; lookups or actions that fail give null from MakeShortcut,
    /// and those entries are removed before returning.
    /// </summary>
    private Shortcut[] AddShortcuts()
    {
        var shortcuts = new List<Shortcut>();

        var enumerateReferencesHotkey =
            KeyboardShortcutManager.GetHotkeyByName(HOTKEY_ENUMERATE_REFERENCES);
        shortcuts.Add(MakeShortcut(enumerateReferencesHotkey, EnumerateReferences, HOTKEY_ENUMERATE_REFERENCES));

        var outputFindAllReferencesHotkey =
            KeyboardShortcutManager.GetHotkeyByName(HOTKEY_FIND_ALL_REFERENCES);
        shortcuts.Add(MakeShortcut(outputFindAllReferencesHotkey,
            OutputFindAllReferences,
            HOTKEY_FIND_ALL_REFERENCES));

        var renameIdentifierHotkey = KeyboardShortcutManager.GetHotkeyByName(HOTKEY_RENAME_IDENTIFIER);
        shortcuts.Add(MakeShortcut(renameIdentifierHotkey, HandleRenameVariableIdentifier,
            HOTKEY_RENAME_IDENTIFIER));

        shortcuts.RemoveAll(shortcut => shortcut == null);

        return shortcuts.ToArray();
    }

    /// <summary>
    /// Unregisters each shortcut; a failed unregister is logged and the rest are still processed.
    /// </summary>
    private void RemoveShortcuts(Shortcut[] shortcuts)
    {
        if (shortcuts is null)
        {
            return;
        }

        foreach (var shortcut in shortcuts)
        {
            if (!KeyboardShortcutManager.UnregisterShortcut(shortcut))
            {
                Log.WriteLine(eLog.YY_LOG_ERROR,
                    $"Error removing shortcut from {nameof(FeatherModule)}");
            }
        }
    }

    /// <summary>
    /// The first press on a variable opens the occurrences gadget with its references; further
    /// presses on the same variable skip the search and only step forward. GotoNext also runs when
    /// no variable is under the cursor, so an open gadget still advances.
    /// </summary>
    [PluginFunction("enumerate_references", "", "Enumerate through all references of a variable",
        "command")]
    public void EnumerateReferences()
    {
        if (Project is null)
        {
            return;
        }
        
        var view = GetActiveDocumentView();
        if (view is null)
        {
            return;
        }

        var variable = GetVariableUnderCursor(view);
        if (variable != null)
        {
            // A search runs only when no gadget is open or it targets a different variable, and no
            // gadget opens for zero references.
            if (OccurrencesGadget.Active is null || !Equals(OccurrencesGadget.Active.Target, variable))
            {
                var references = FindAllReferences.SearchForVariable(variable);
                if (references.Count > 0)
                {
                    OccurrencesGadget.Open(variable, references);
                }
            }
        }

        // move our gadget to the next occurrence
        OccurrencesGadget.Active?.GotoNext();
    }

    /// <summary>
    /// Resolves the variable the same way as EnumerateReferences but prints every reference at once
    /// instead of stepping.
    /// </summary>
    [PluginFunction("find_all_references", "", "Prints all references to a variable to the Search Output window",
        "command")]
    public void OutputFindAllReferences()
    {
        if (Project is null)
        {
            return;
        }

        var view = GetActiveDocumentView();
        if (view is null)
        {
            return;
        }

        var variable = GetVariableUnderCursor(view);
        if (variable is null)
        {
            return;
        }

        OccurrencesListWindow.PrintSearchResults(FindAllReferences.SearchForVariable(variable));
    }

    /// <summary>
    /// Shows a warning dialog when the rewriter reports that the identifier cannot be renamed;
    /// otherwise it opens the refactor window for the variable.
    /// </summary>
    [PluginFunction("rename_identifier", "", "Renames an identifier", "command")]
    public void HandleRenameVariableIdentifier()
    {
        if (Project is null)
        {
            return;
        }
        
        var view = GetActiveDocumentView();
        if (view is null)
        {
            return;
        }

        var variable = GetVariableUnderCursor(view);
        if (variable is null)
        {
            return;
        }

        if (!RenameIdentifierRewriter.IsIdentifierRenameable(variable.Identifier, variable.Context))
        {
            MessageDialog.ShowWarning("Feather_RefactorCannotRenameDialog_Title",
                "Feather_RefactorCannotRenameDialog_Content");
            return;
        }

        ApplyRefactorWindow.Show(variable);
    }
    
    /// <summary>
    /// Uses the lint messages view while the other text editor panel is off and the diagnostics
    /// view while it is on, matching the panel check in IsEnabled.
    /// </summary>
    [PluginFunction("show_feather_messages", "show_syntax_errors", "Show Feather Messages", "command")]
    public void ShowFeatherErrors()
    {
        if (!TextEditorPanel.IsEnabled)
        {
            Command.execute("feather_lint_messages_show");
        }
        else
        {
            Command.execute("show_diagnostics");
        }
    }

    #endregion

    #region Variables and Calls

    /// <summary>
    /// A null view throws; no project or no context for the document gives null. The project is
    /// read through FeatherRuntime rather than this module's property.
    /// </summary>
    private static GmlVariable GetVariableUnderCursor(YYCodeEditor.DocumentView view)
    {
        if (view == null)
        {
            throw new ArgumentNullException("view");
        }

        var doc = view.GetDocument();
        var cursorPos = view.CursorPos;
        
        var context = FeatherRuntime.Project?.Contexts[doc.Subresource ?? doc.Resource];
        if (context == null) return null;

        // The identifier path is read before the context is narrowed to the scope at the cursor.
        // The variable is then resolved within that scope and its global and self contexts.
        var identifierPath = DocumentUtility.GetIdentifierPathAtCursor(doc, cursorPos.Line, cursorPos.Column).Item1;
        ContextUtility.ResolveContextAtPosition(context, cursorPos.Line, cursorPos.Column,
            out context,
            out ResourceContext globalContext,
            out ResourceContext selfContext);

        return ContextUtility.ResolveVariableFromPath(identifierPath, context, globalContext, selfContext, false).Item1;
    }

    #endregion
    
    #region Hacks for FeatherRuntime

    // HACK This doesn't belong in FeatherModule, but it was easy
    public void HACK_FileCache_Remove(ResourceBase resource)
    {
        FileCache.Remove(resource);
    }

    // HACK This doesn't belong in FeatherModule, but it was easy
    public void HACK_CreateAsset(string assetType, string name)
    {
        // The resource type comes from the IDE asset data for the given name; the editor opens
        // only if a resource was created and the always-open preference is set.
        var newResource = ResourcesHelper.CreateNewResource(IDEAssetData.GetData(assetType).type, name);
        if (newResource != null && PreferencesManager.Get<bool>("cloud.General Settings.AlwaysOpenNewResources"))
        {
            ResourcesHelper.OpenResourceEditor(newResource);
        }
    }
    
    // HACK This doesn't belong in FeatherModule, but it was easy
    public void HACK_OpenSearchResult(ResourceBase resource, ResourceBase subresource)
    {
        // Enqueued on the UI dispatcher; the highlight command receives the resource pair with
        // lineNum -1 and charNum 0.
        UiDispatcher.Enqueue(() => Command.execute("highlight_event_search_result", new Result
        {
            resource = resource,
            subresource = subresource,
            charNum = 0,
            lineNum = -1
        }));
    }
    
    public void HACK_MessageHighlighter_ResetCursorTracking(ResourceContext resourceContext)
    {
        MessageHighlighter.ResetCursorTracking(resourceContext);
    }

    public string HACK_Language_GetString(string key)
    {
        return Language.GetString(key);
    }

    /// <summary>
    /// Disables or enables SolbeTec syntax errors. Enabling syntax errors may be buggy, and should only be done when disabling Feather features.
    /// </summary>
    private void DisableYoYoSyntaxErrors(bool _disable)
    {
        // The flag is passed unchanged to the gutter plugin and the module, so true turns both off
        // and false back on.
        TextEditorManager.DisableGutterPlugin("SyntaxErrorsGutterPlugin", _disable);
        PluginManager.DisablePlugin("SyntaxErrorsModule", _disable);
        // When re-enabling with a project open, the built-in syntax errors view is shown.
        if(!_disable && Project != null)
        {
            Command.execute("show_syntax_errors");
        }
        // The menu entry label follows whichever checker is active; a missing entry is skipped.
        var view = Package.WindowManager.GetDesktopDetails().MasterMenuBar.FindGadget<MenuEntry>("bar_views_syntax_errors");
        if(view != null)
        {
            view.LocalisedLabel = _disable ? "Feather_LintMessages_Title" : "Views_Menu_SyntaxErrors";
        }
    }
    #endregion

    /// <summary>
    /// Disposes the resources that require disposing
    /// </summary>
    public void Dispose()
    {
        // Passing the nulled field again returns early in RemoveShortcuts, so a second Dispose
        // does nothing.
        RemoveShortcuts(m_shortcuts);
        m_shortcuts = null;
    }
}
