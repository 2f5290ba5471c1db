// IDE stand-in: the typed commands (one a line) through which a user drives the host, and what each shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.FileAPI;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.Utils.SearchReplace;
using YYCodeEditor;

namespace SolbeTec.Host
{
    /// <summary>
    /// Runs typed commands ('#' comments and blank lines ignored); line and column numbers are 1-based, list rows too.
    /// Each command is echoed ("> ...") with what the user would see after it.
    /// </summary>
    public sealed class HostCommands
    {
        private readonly PluginHost host;
        private readonly TextWriter output;
        private TextEditorPanel lastEditor;
        private List<CodeCompItem> completions = new List<CodeCompItem>();
        private int candidateLength;

        public HostCommands(PluginHost host)
        {
            this.host = host;
            output = host.Output;
        }

        public bool Quit { get; private set; }

        private static WindowManager Wm => WindowManager.Instance;

        public void RunAll(TextReader input)
        {
            string line;
            while (!Quit && (line = input.ReadLine()) != null)
                Run(line);
        }

        public void Run(string line)
        {
            line = line.TrimStart().TrimEnd('\r', '\n');
            if (line.Trim().Length == 0 || line.StartsWith("#"))
                return;
            output.WriteLine("> " + line);
            // Input waits while the plug-in blocks it (a rewrite in progress).
            while (IDE.IsInputBlocked)
                host.Step();
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), raw = sp < 0 ? "" : line.Substring(sp + 1);
            try
            {
                Execute(cmd, raw, raw.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (IndexOutOfRangeException)
            {
                output.WriteLine("error: missing argument");
            }
            catch (Exception e)
            {
                output.WriteLine($"error: {e.GetType().Name}: {e.Message}");
                if (!(e is ArgumentException || e is InvalidOperationException || e is FormatException))
                    Console.Error.WriteLine(e);
            }
        }

        private void Execute(string cmd, string raw, string[] a)
        {
            string rest = raw.Trim();
            switch (cmd)
            {
                case "open":
                    ProjectInfo p = host.OpenProject(rest);
                    output.WriteLine($"project {p.Directory} open: {p.Resources.Count} resources");
                    break;
                case "close":
                    host.CloseProject();
                    output.WriteLine("project closed");
                    break;
                case "run":
                    if (!Command.Names.Contains(a[0]))
                        output.WriteLine("unknown command " + a[0] + " (ignored)");
                    else
                        output.WriteLine("ran " + a[0]);
                    Command.execute(a[0], a.Skip(1).ToArray<object>());
                    host.Step(2);
                    break;
                case "hotkey":
                    output.WriteLine(KeyboardShortcutManager.Press(rest) ? "pressed " + rest : "no shortcut bound to " + rest);
                    host.Step(2);
                    break;
                case "edit":
                    Edit(a);
                    break;
                case "cursor":
                    Editor().DocumentView.SetCursor(Num(a[0]) - 1, Num(a[1]) - 1);
                    host.Step(2);
                    PrintCursor();
                    break;
                case "type":
                    TextEditorPanel panel = Editor();
                    if (Wm.ActiveGadget != panel)
                        Wm.SetFocus(panel);
                    Wm.TypeText(Unescape(raw));
                    host.Step(2);
                    PrintCursor();
                    break;
                case "key":
                    PressKey(a);
                    break;
                case "save":
                    Document doc = Editor().DocumentView.GetDocument();
                    doc.Save();
                    host.RunUntilIdle();
                    output.WriteLine("saved " + Relative(doc.SourceFile));
                    break;
                case "complete":
                    Complete(a);
                    break;
                case "pick":
                    Pick(Num(a[0]));
                    break;
                case "hover":
                    Hover(a);
                    break;
                case "click":
                case "dclick":
                case "rclick":
                    GUIBase g = Find(a[0]);
                    (float x, float y) = a.Length > 2 ? (Float(a[1]), Float(a[2])) : Centre(g);
                    Mouse(cmd, g, x, y);
                    output.WriteLine(cmd + "ed " + g.Describe());
                    if (cmd == "rclick")
                        PrintMenus();
                    break;
                case "row":
                    Row(Find(a[0]), Num(a[1]), a.Length > 2 ? a[2] : "click");
                    break;
                case "menu":
                    Menu(rest);
                    break;
                case "text":
                    Text(a[0], a.Length > 1 ? Unescape(raw.TrimStart().Substring(a[0].Length + 1)) : "");
                    break;
                case "pref":
                    Pref(rest);
                    break;
                case "file":
                    WriteFile(a[0], Unescape(raw.TrimStart().Substring(a[0].Length).TrimStart()));
                    host.RunUntilIdle();
                    output.WriteLine("wrote " + a[0]);
                    break;
                case "frames":
                    host.Step(Num(a[0]));
                    output.WriteLine($"ran {a[0]} frames");
                    break;
                case "wait":
                    output.WriteLine($"idle after {host.RunUntilIdle()} frames");
                    break;
                case "print":
                    Print(a.Length > 0 ? a[0] : "windows", a.Length > 1 ? rest.Substring(a[0].Length).Trim() : null);
                    break;
                case "quit":
                case "exit":
                    Quit = true;
                    break;
                default:
                    output.WriteLine("unknown host command " + cmd);
                    break;
            }
        }

        #region Actions

        private void Edit(string[] a)
        {
            ResourceBase r = ProjectInfo.Current?.FindResourceByName(a[0]) ?? throw new ArgumentException("no resource " + a[0]);
            ResourceBase sub = null;
            int i = 1;
            if (a.Length > 1 && !int.TryParse(a[1], out _))
            {
                sub = Part(r, a[1]) ?? throw new ArgumentException($"{a[0]} has no {a[1]}");
                i = 2;
            }
            string command = ResourcesHelper.EditorCommand(r);
            if (!Command.Names.Contains(command))
                throw new ArgumentException($"{a[0]} has no code editor");
            Command.execute(command, new List<ResourceBase> { r },
                new Result { resource = r, subresource = sub, lineNum = (a.Length > i ? Num(a[i]) : 1) - 1, charNum = (a.Length > i + 1 ? Num(a[i + 1]) : 1) - 1 });
            host.Step(2);
            output.WriteLine("editing " + Relative(Editor().DocumentView.GetDocument().SourceFile));
            PrintCursor();
        }

        /// <summary>The event, moment or room instance of r named by its code file's name (without .gml).</summary>
        private static ResourceBase Part(ResourceBase r, string name) => r switch
        {
            GMObject o => o.events.FirstOrDefault(e => e.name == name),
            GMTimeline t => t.moments.FirstOrDefault(m => m.name == name)?.evnt,
            GMRoom room => room.instances.FirstOrDefault(x => x.name == name || x.GetCodePath(null) == name + ".gml"),
            _ => null
        };

        /// <summary>A file changed on disk: written, reported to the file system's listeners, and a code file published again.</summary>
        private static void WriteFile(string relative, string text)
        {
            string path = ProjectInfo.Current.Directory + "/" + relative;
            File.WriteAllText(path, text);
            FileSystem.ReportChanges(new List<string> { path }, new List<string>());
            string[] parts = relative.Split('/');
            ResourceBase r = parts.Length == 3 ? ProjectInfo.Current.FindResourceByName(parts[1]) : null;
            string stem = Path.GetFileNameWithoutExtension(relative);
            ResourceBase owner = r is GMScript || r is GMRoom && stem == "RoomCreationCode" ? r : r == null ? null : Part(r, stem);
            if (owner != null && relative.EndsWith(".gml"))
                DalroMex.CodeCompose.CodePublisher.OnParseFile.Fire(h => h(owner, path));
        }

        private void PressKey(string[] a)
        {
            Key key = a[0].Length == 1 && char.IsLetter(a[0][0]) ? Key.A + (char.ToUpperInvariant(a[0][0]) - 'A')
                : Enum.Parse<Key>(a[0], true);
            var mods = KeyModifiers.None;
            var held = new List<Key>();
            foreach (string m in a.Skip(1))
            {
                (KeyModifiers mod, Key k) = m.ToLowerInvariant() switch
                {
                    "ctrl" => (KeyModifiers.LeftControl, Key.LeftControl),
                    "shift" => (KeyModifiers.LeftShift, Key.LEFTSHIFT),
                    "alt" => (KeyModifiers.LeftAlt, Key.LEFTALT),
                    _ => throw new ArgumentException("unknown modifier " + m)
                };
                mods |= mod;
                held.Add(k);
            }
            bool plain = (mods & ~KeyModifiers.LeftShift) == 0;
            uint unicode = key == Key.SPACE ? ' '
                : plain && key >= Key.A && key <= Key.Z ? (uint)((mods == 0 ? 'a' : 'A') + (key - Key.A)) : 0;
            held.ForEach(k => KeyboardManager.SetKeyDown(k, true));
            bool handled = Wm.KeyDown(key, mods, unicode);
            held.ForEach(k => KeyboardManager.SetKeyDown(k, false));
            host.Step(2);
            output.WriteLine($"key {a[0]}{(mods != 0 ? " + " + mods : "")}: {(handled ? "handled" : "not handled")} (focus: {Wm.ActiveGadget?.Describe() ?? "none"})");
        }

        private void Complete(string[] a)
        {
            DocumentView view = Editor().DocumentView;
            if (a.Length >= 2)
                view.SetCursor(Num(a[0]) - 1, Num(a[1]) - 1);
            string line = view.GetDocument().GetTextForLine(view.CursorPos.Line);
            int start = CodeEditor.WordStart(line, view.CursorPos.Column);
            candidateLength = view.CursorPos.Column - start;
            completions = TextEditorManager.TheCodeEditor.RequestCompletions(view) ?? new List<CodeCompItem>();
            output.WriteLine($"completions for '{line.Substring(start, candidateLength)}' at {view.CursorPos.Line + 1}:{view.CursorPos.Column + 1}"
                + $" ({TextEditorManager.TheCodeEditor.IntellisenseProvider.GetType().Name}): {completions.Count}");
            for (int i = 0; i < completions.Count; i++)
                output.WriteLine($"  {i + 1}. {completions[i]}");
        }

        private void Pick(int n)
        {
            CodeCompItem item = completions[n - 1];
            DocumentView view = Editor().DocumentView;
            TextEditorManager.TheCodeEditor.IntellisenseProvider.InformSelectedItem(view.GetDocument(), item);
            Wm.SetFocus(Editor());
            Wm.TypeText(new string('\b', candidateLength) + item.Name);
            host.Step(2);
            output.WriteLine("picked " + item.Name);
            PrintCursor();
        }

        private void Hover(string[] a)
        {
            GUIBase g;
            float x, y;
            if (int.TryParse(a[0], out int line))
            {
                TextEditorPanel panel = Editor();
                point pos = panel.CharPosToPanelPos(line - 1, Num(a[1]) - 1);
                (g, x, y) = (panel, pos.x, pos.y);
            }
            else
            {
                g = Find(a[0]);
                (x, y) = a.Length > 2 ? (Float(a[1]), Float(a[2])) : Centre(g);
            }
            // The mouse arrives, then rests: mouse-over events every frame until a tooltip shows (at most about a second).
            Wm.MouseMove(g, x - 1, y);
            for (int i = 0; i < 60 && !Popups().Any(); i++)
            {
                Wm.MouseMove(g, x, y);
                host.Step();
            }
            host.Step(2);
            List<GUIBase> popups = Popups().ToList();
            output.WriteLine($"mouse over {g.Describe()} at {x:0.#},{y:0.#}: " + (popups.Count == 0 ? "no tooltip" : "tooltip"));
            popups.ForEach(w => PrintTree(w, 1));
        }

        private void Mouse(string kind, GUIBase g, float x, float y)
        {
            if (kind == "dclick")
            {
                Wm.Click(g, x, y);
                Wm.DoubleClick(g, x, y);
            }
            else if (kind == "rclick")
                Wm.RightClick(g, x, y);
            else
                Wm.Click(g, x, y);
            host.Step(2);
        }

        /// <summary>A row of a list that draws rows of its font's height plus 8 (MessagesListBox).</summary>
        private void Row(GUIBase list, int index, string how)
        {
            float pitch = FontTTF.Height + 8;
            float y = (index - 1) * pitch + pitch / 2;
            if (how == "hover")
            {
                Wm.MouseMove(list, 8, y);
                host.Step(2);
            }
            else if (how == "ctrl")
            {
                KeyboardManager.SetKeyDown(Key.LeftControl, true);
                Wm.Click(list, 8, y);
                KeyboardManager.SetKeyDown(Key.LeftControl, false);
                host.Step(2);
            }
            else
                Mouse(how, list, 8, y);
            output.WriteLine($"{how} row {index} of {list.Name ?? list.GetType().Name} at y {y}");
            if (how == "rclick")
                PrintMenus();
        }

        private void Menu(string label)
        {
            if (label.Length == 0)
            {
                PrintMenus();
                return;
            }
            MenuEntry entry = Menus().Reverse<ContextMenu>().SelectMany(m => m.Children.OfType<MenuEntry>())
                .FirstOrDefault(e => e.Label == label) ?? throw new ArgumentException("no open menu entry " + label);
            Wm.Click(entry, 1, 1);
            host.Step(2);
            output.WriteLine("clicked menu entry " + label);
            PrintMenus();
        }

        private void Text(string name, string text)
        {
            var box = Find(name) as TextBox ?? throw new ArgumentException(name + " is not a text box");
            Wm.SetFocus(box);
            box.SelectAll();
            if (text.Length == 0)
                Wm.KeyDown(Key.BACKSPACE);
            else
                Wm.TypeText(text);
            box.Commit();
            host.Step(2);
            output.WriteLine($"{name} = \"{box.Text}\"");
        }

        private void Pref(string rest)
        {
            int eq = rest.IndexOf('='), cut = eq > 0 ? eq : rest.LastIndexOf(' ');
            string key = rest.Substring(0, cut).Trim(), value = rest.Substring(cut + 1).Trim();
            PreferencesManager.SetValue(key, value);
            PreferencesManager.Save("${user_directory}", true);
            host.RunUntilIdle();
            output.WriteLine($"{key} = {PreferencesManager.Get<string>(key)}");
        }

        #endregion

        #region Finding things

        /// <summary>The active code editor panel, else the one used last, else any open one.</summary>
        private TextEditorPanel Editor()
        {
            if ((Wm.ActiveWindow as DocumentWindow)?.GetActiveTabControl().ActiveTab?.TabPanel is TextEditorPanel active)
                lastEditor = active;
            if (lastEditor == null || !Wm.IsLive(lastEditor))
                lastEditor = Wm.CurrentWorkspace.TabPanel.ChildWindows.OfType<DocumentWindow>()
                    .Select(w => w.GetActiveTabControl().ActiveTab?.TabPanel).OfType<TextEditorPanel>().LastOrDefault();
            return lastEditor ?? throw new InvalidOperationException("no code editor open");
        }

        /// <summary>A gadget of a shown window by name or type name (front window first), a window also by its title; "editor" is the code editor.</summary>
        private GUIBase Find(string name)
        {
            if (name == "editor")
                return Editor();
            GUIBase found = null;
            foreach (GUIBase w in Wm.Windows.Reverse().Where(WindowManager.IsShown))
            {
                if ((w as Window)?.Title == name)
                    return w;
                w.TraverseGadgets(g => (found ??= g.Name == name || g.GetType().Name == name ? g : null) == null, true);
                if (found != null)
                    return found;
            }
            throw new ArgumentException("no gadget " + name);
        }

        private static IEnumerable<ContextMenu> Menus() => Wm.Windows.OfType<ContextMenu>().Where(WindowManager.IsShown);

        private static IEnumerable<GUIBase> Popups() => Wm.Windows.OfType<PopupWindow>().Where(WindowManager.IsShown);

        private static (float, float) Centre(GUIBase g) => (g.AbsoluteContentRect.w / 2, g.AbsoluteContentRect.h / 2);

        private static int Num(string s) => int.Parse(s, CultureInfo.InvariantCulture);

        private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static string Unescape(string s) =>
            s.Replace("\\\\", "\u0001").Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\b", "\b").Replace("\u0001", "\\");

        private static string Relative(string path)
        {
            string dir = ProjectInfo.Current?.Directory;
            path = path?.Replace('\\', '/');
            return dir != null && path != null && path.StartsWith(dir + "/") ? path.Substring(dir.Length + 1) : path;
        }

        #endregion

        #region Printing

        private void Print(string what, string arg)
        {
            switch (what)
            {
                case "windows":
                    output.WriteLine("menu bar:");
                    PrintTree(Wm.GetDesktopDetails().MasterMenuBar, 1);
                    foreach (GUIBase w in Wm.Windows.Where(WindowManager.IsShown))
                        PrintTree(w, 0);
                    break;
                case "window":
                    PrintTree(Find(arg), 0);
                    break;
                case "console":
                    Lines("console", StudioConsole.GetEntries(eOutputStream.output));
                    break;
                case "search":
                    Lines("search output", StudioConsole.GetEntries(eOutputStream.search));
                    break;
                case "clipboard":
                    Lines("clipboard", SystemClipboard.GetText().Split('\n').Where(l => l.Length > 0));
                    break;
                case "editor":
                    PrintEditor(arg);
                    break;
                case "draw":
                    Lines("draw log", Renderer.For(null));
                    break;
                case "progress":
                    lock (Wm.ProgressBars)
                        Lines("progress bars", Wm.ProgressBars.Select(p => $"{p.Key}: {p.Value:0.##}").ToList());
                    break;
                case "dialog":
                    lock (MessageDialog.Shown)
                        Lines("message dialogs", MessageDialog.Shown.ToList());
                    break;
                case "prefs":
                    PrintPrefs(arg);
                    break;
                case "modules":
                    Lines("modules", host.Modules.Select(m => m.GetType().FullName));
                    break;
                case "commands":
                    Lines("commands", Command.Names);
                    break;
                case "menu":
                    PrintMenus();
                    break;
                default:
                    output.WriteLine("print what? windows | window <name> | console | search | clipboard | editor [resource] | draw | progress | dialog | prefs [key] | modules | commands | menu");
                    break;
            }
        }

        private void Lines(string title, IEnumerable<object> items)
        {
            List<object> list = items.ToList();
            output.WriteLine($"{title}: {(list.Count == 0 ? "(empty)" : list.Count.ToString())}");
            foreach (object item in list)
                output.WriteLine("  " + item);
        }

        private void PrintMenus()
        {
            List<ContextMenu> menus = Menus().ToList();
            if (menus.Count == 0)
                output.WriteLine("no menu open");
            menus.ForEach(m => PrintTree(m, 1));
        }

        private void PrintPrefs(string filter)
        {
            var saved = File.Exists(PreferencesManager.FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PreferencesManager.FilePath)) : new Dictionary<string, string>();
            List<string> lines = saved.Where(kv => filter == null || kv.Key.Contains(filter)).Select(kv => kv.Key + " = " + kv.Value).ToList();
            if (lines.Count == 0 && filter != null)
                lines.Add(filter + " = " + (PreferencesManager.Get<string>(filter) ?? "(not set)"));
            Lines("preferences (" + PreferencesManager.FilePath + ")", lines);
        }

        private void PrintCursor()
        {
            DocumentView view = Editor().DocumentView;
            string text = view.GetDocument().GetTextForLine(view.CursorPos.Line);
            output.WriteLine($"cursor {view.CursorPos.Line + 1}:{view.CursorPos.Column + 1}  {text.Insert(view.CursorPos.Column, "|")}");
        }

        /// <summary>The gadget tree: type, name, text, state; '*' marks the focus; then the text and images the gadget drew last frame.</summary>
        private void PrintTree(GUIBase g, int depth)
        {
            string pad = new string(' ', depth * 2);
            DockTab tab = g.parent == null ? Wm.DockTabOf(g) : null;
            output.WriteLine(pad + (g == Wm.ActiveGadget ? "* " : "") + g.Describe() + (tab != null ? $" (dock tab '{Language.GetString(tab.Title)}')" : ""));
            if (g is TextEditorPanel panel)
                EditorLines(panel, pad + "    ");
            else
                foreach (string line in DrawnRows(g).Where(l => l != g.DisplayText))
                    output.WriteLine(pad + "    | " + line);
            foreach (GUIBase c in g.Children.ToList())
                PrintTree(c, depth + 1);
        }

        /// <summary>The gadget's own drawing of the last frame, in rows (records less than 8 px apart), left to right.</summary>
        private static IEnumerable<string> DrawnRows(GUIBase g)
        {
            var rows = new List<List<DrawRecord>>();
            foreach (DrawRecord r in Renderer.For(g).Where(r => r.Gadget == g && r.Kind != "rect").OrderBy(r => r.Y))
                if (rows.Count > 0 && r.Y - rows[^1][0].Y < 8)
                    rows[^1].Add(r);
                else
                    rows.Add(new List<DrawRecord> { r });
            return rows.Select(row => string.Join(" | ", row.OrderBy(r => r.X).Select(Token)));
        }

        private static string Token(DrawRecord r) => r.Kind switch
        {
            "text" => r.Text,
            "image" => "[" + r.Text?.Split(' ').Last() + "]",
            _ => "{" + r.Kind + " " + ColourName(r.Colour) + "}"
        };

        private static string ColourName(Colour c) =>
            typeof(Colour).GetProperties().Where(p => p.PropertyType == typeof(Colour) && p.GetMethod.IsStatic)
                .FirstOrDefault(p => p.GetValue(null).Equals(c))?.Name ?? c?.ToString();

        private void PrintEditor(string resource)
        {
            if (resource == null)
            {
                TextEditorPanel panel = Editor();
                Document doc = panel.DocumentView.GetDocument();
                output.WriteLine($"editor {Relative(doc.SourceFile)}{(doc.Modified ? " (modified)" : "")}, cursor {panel.DocumentView.CursorPos.Line + 1}:{panel.DocumentView.CursorPos.Column + 1}");
                EditorLines(panel, "  ");
                return;
            }
            foreach (Document doc in TextEditorManager.TheCodeEditor.Documents.Where(d => (d.Subresource ?? d.Resource).name == resource || d.Resource.name == resource))
            {
                output.WriteLine($"document {Relative(doc.SourceFile)}{(doc.Modified ? " (modified)" : "")}");
                var panel = doc.Views.Select(v => v.Viewer).OfType<TextEditorPanel>().FirstOrDefault(Wm.IsLive);
                if (panel != null)
                    EditorLines(panel, "  ");
                else
                    for (int i = 0; i < doc.GetLineCount(); i++)
                        output.WriteLine($"  {i + 1,4}   | {doc.GetTextForLine(i)}");
            }
        }

        /// <summary>
        /// The document's lines: '>' marks the cursor line, '@' a gutter icon drawn on the line; under a line, each squiggly
        /// underline drawn last frame as '~' below the columns it spans, with its colour.
        /// </summary>
        private void EditorLines(TextEditorPanel panel, string pad)
        {
            DocumentView view = panel.DocumentView;
            Document doc = view.GetDocument();
            float lh = doc.Settings.StyleConfig.LineHeight, cw = doc.Settings.StyleConfig.CharWidth;
            float textLeft = panel.GetGutterWidth(true) - panel.HorizontalScrollValue;
            List<DrawRecord> records = Renderer.For(panel).Where(r => r.Gadget == panel && r.Kind != "text").ToList();
            for (int line = 0; line < doc.GetLineCount(); line++)
            {
                float top = (line - panel.TopLine) * lh;
                var mine = records.Where(r => r.Y >= top && r.Y < top + lh).ToList();
                bool icon = mine.Any(r => r.Kind == "image" && r.X < textLeft);
                output.WriteLine($"{pad}{(line == view.CursorPos.Line ? ">" : " ")}{line + 1,4} {(icon ? "@" : " ")} | {doc.GetTextForLine(line)}");
                foreach (DrawRecord r in mine.Where(r => r.Kind == "prim").OrderBy(r => r.X))
                {
                    int from = (int)Math.Round((r.X - textLeft) / cw), to = (int)Math.Round((r.X + r.W - textLeft) / cw);
                    output.WriteLine($"{pad}         | {new string(' ', Math.Max(0, from))}{new string('~', Math.Max(1, to - from))} {ColourName(r.Colour)}");
                }
            }
        }

        #endregion
    }
}
