// IDE stand-in: the window manager (windows, focus, docks, progress bars, the frame loop, input the host injects) and image loading.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Core.CoreOS.Input;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.Events;
using SolbeTec.Graphics;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI
{
    public enum eDockContainerType { UNIQUE, DOCUMENT }

    public interface IDockContainer
    {
        int FindDockTab(string name);
        int CreateTab(string title, string name);
        void RenameDockTab(int index, string title);
        void DockGadget(GUIBase g, int tabIndex, bool b1, int i, bool b2);
    }

    public sealed class DockTab
    {
        public string Name, Title;
        public readonly List<GUIBase> Gadgets = new List<GUIBase>();
    }

    /// <summary>A dock: tabs of docked gadgets; only the active tab's gadgets are shown.</summary>
    public sealed class DockContainer : IDockContainer
    {
        public readonly List<DockTab> Tabs = new List<DockTab>();
        public int ActiveTab { get; private set; } = -1;

        public int FindDockTab(string name) => Tabs.FindIndex(t => t.Name == name);

        public int CreateTab(string title, string name)
        {
            Tabs.Add(new DockTab { Name = name, Title = title });
            return Tabs.Count - 1;
        }

        public void RenameDockTab(int index, string title) => Tabs[index].Title = title;

        public void DockGadget(GUIBase g, int tabIndex, bool b1, int i, bool b2)
        {
            Undock(g);
            Tabs[tabIndex].Gadgets.Add(g);
            if (g is Window w)
                w.Docked = true;
            WindowManager.Instance.AddWindow(g, false);
            Activate(tabIndex);
        }

        internal bool Undock(GUIBase g) => Tabs.Count(t => t.Gadgets.Remove(g)) > 0;

        internal void Activate(int tabIndex)
        {
            ActiveTab = tabIndex;
            for (int t = 0; t < Tabs.Count; t++)
                foreach (GUIBase g in Tabs[t].Gadgets)
                    g.shown = t == tabIndex;
        }

        internal DockTab TabOf(GUIBase g) => Tabs.FirstOrDefault(t => t.Gadgets.Contains(g));
    }

    public sealed class Workspace
    {
        /// <summary>The panel holding the workspace's windows (document windows go in here).</summary>
        public WorkspaceTabPanel TabPanel { get; } = new WorkspaceTabPanel();
    }

    public sealed class DesktopDetails
    {
        public MenuBar MasterMenuBar { get; } = new MenuBar();
    }

    /// <summary>
    /// The windows of the desktop. One instance (Instance). Top-level gadgets (windows, popups, menus, the workspace panel)
    /// are kept in front-to-back order; focus is a history, so closing a window gives focus back to the last live gadget.
    /// </summary>
    public partial class WindowManager
    {
        public static WindowManager Instance { get; } = new WindowManager();

        public static float MouseX, MouseY;
        public static float Width = 1280, Height = 720;
        public static int MouseOverDesktopID => 0;

        public static readonly EventHook<PreProcessEvent> OnPreProcess = new EventHook<PreProcessEvent>();
        public static readonly EventHook<PostLayoutEvent> OnPostLayout = new EventHook<PostLayoutEvent>();

        /// <summary>Progress bars by title: 0..1, and 1 once completed.</summary>
        public readonly Dictionary<string, float> ProgressBars = new Dictionary<string, float>();

        private readonly List<GUIBase> windows = new List<GUIBase>();
        private readonly List<GUIBase> focusHistory = new List<GUIBase>();
        private readonly Dictionary<eDockContainerType, DockContainer> docks = new Dictionary<eDockContainerType, DockContainer>();
        private readonly DesktopDetails desktop = new DesktopDetails();
        private GUIBase hovered;

        private WindowManager()
        {
            desktop.MasterMenuBar.AddChildGadget(new MenuEntry { Name = "bar_views_syntax_errors", Label = "Syntax Errors" });
            AddWindow(CurrentWorkspace.TabPanel);
        }

        public Workspace CurrentWorkspace { get; } = new Workspace();

        /// <summary>Where the workspace panel and docked windows go; floating windows are placed on the whole desktop.</summary>
        public static rect WorkspaceArea => new rect(0, 0, Width, Height * 0.6f);
        public static rect DockArea => new rect(0, Height * 0.6f, Width, Height * 0.4f);

        /// <summary>Top-level gadgets, back to front.</summary>
        public IReadOnlyList<GUIBase> Windows
        {
            get
            {
                lock (windows)
                    return windows.ToList();
            }
        }

        public static bool IsShown(GUIBase topLevel) => topLevel.shown;

        /// <summary>True when g is in a shown top-level gadget.</summary>
        public bool IsLive(GUIBase g)
        {
            GUIBase root = g.Root;
            lock (windows)
                return windows.Contains(root) && root.shown;
        }

        public GUIBase ActiveGadget
        {
            get
            {
                lock (windows)
                    return focusHistory.LastOrDefault(IsLive);
            }
        }

        /// <summary>The window around the focused gadget (the focused gadget itself when it is one).</summary>
        public GUIBase ActiveWindow
        {
            get
            {
                for (GUIBase g = ActiveGadget; g != null; g = g.parent)
                    if (g is Window)
                        return g;
                return null;
            }
        }

        public static bool MouseIsOverGadget(GUIBase g, float x, float y) => Instance.IsLive(g) && g.AbsoluteContentRect.Contains(x, y);

        public void AddWindow(GUIBase w, bool showOnAdd = true, bool setModal = false)
        {
            lock (windows)
            {
                if (!windows.Contains(w))
                    windows.Add(w);
                if (showOnAdd)
                    w.shown = true;
            }
            w.DirtyLayout();
        }

        /// <summary>Takes a top-level gadget off the desktop (and out of its dock); false when it was not there.</summary>
        public bool RemoveWindow(GUIBase w)
        {
            lock (windows)
            {
                foreach (DockContainer d in docks.Values)
                    d.Undock(w);
                w.shown = false;
                if (hovered != null && hovered.IsChildOf(w))
                    hovered = null;
                return windows.Remove(w);
            }
        }

        public void Hide(GUIBase w) => w.shown = false;

        /// <summary>Shows g's top-level gadget (its dock tab when docked) and brings it to the front.</summary>
        public void PanToGadget(GUIBase g)
        {
            GUIBase root = g.Root;
            lock (windows)
            {
                if (!windows.Remove(root))
                    return;
                windows.Add(root);
                DockContainer dock = docks.Values.FirstOrDefault(d => d.TabOf(root) != null);
                if (dock != null)
                    dock.Activate(dock.Tabs.IndexOf(dock.TabOf(root)));
                else
                    root.shown = true;
            }
        }

        public void SetFocus(GUIBase g, bool a = true, bool b = false, bool c = false)
        {
            if (g == null)
                return;
            PanToGadget(g);
            lock (windows)
            {
                focusHistory.Remove(g);
                focusHistory.Add(g);
            }
        }

        public void ActivateDockedWindow(Window w) => SetFocus(w);

        public IList<GUIBase> CreateLayout(string layoutName) => LayoutManager.CreateLayout(layoutName);

        public IDockContainer GetDock(eDockContainerType t, int index, Guid id)
        {
            lock (docks)
            {
                if (!docks.TryGetValue(t, out DockContainer d))
                    docks[t] = d = new DockContainer();
                return d;
            }
        }

        /// <summary>Docks w again when the saved layout (see WindowInfo) says it was docked.</summary>
        public void RestoreDockState(Window w, XmlNode layout)
        {
            if (!(layout?.SelectSingleNode("descendant-or-self::*[@Docked='true']") is XmlElement e))
                return;
            IDockContainer dock = GetDock(eDockContainerType.UNIQUE, -1, default);
            string tab = e.GetAttribute("DockTab");
            int index = dock.FindDockTab(tab);
            dock.DockGadget(w, index >= 0 ? index : dock.CreateTab(w.LocaliseTitle, tab), false, -1, true);
        }

        public DockTab DockTabOf(GUIBase g)
        {
            lock (docks)
                return docks.Values.Select(d => d.TabOf(g)).FirstOrDefault(t => t != null);
        }

        public void UpdateProgressBar(string id, float progress)
        {
            lock (ProgressBars)
                ProgressBars[id] = progress;
        }

        public void CompleteProgressBar(string id) => UpdateProgressBar(id, 1);

        public DesktopDetails GetDesktopDetails() => desktop;

        #region Host: frame loop, input

        /// <summary>One frame: OnPreProcess, layout of shown gadgets (OnLayoutUpdate when dirty or moved), OnPostLayout, rendering.</summary>
        public void RunFrame(TimeSpan dt)
        {
            Renderer.Clear();
            OnPreProcess.Fire(h => h(dt));
            List<GUIBase> shown = Windows.Where(w => w.shown).ToList();
            foreach (GUIBase w in shown)
                w.Arrange(w == CurrentWorkspace.TabPanel ? WorkspaceArea : w is Window win && win.Docked ? DockArea : new rect(0, 0, Width, Height));
            OnPostLayout.Fire(h => h());
            foreach (GUIBase w in Windows.Where(w => w.shown))
                w.RenderTree(dt);
            Renderer.Current = null;
        }

        /// <summary>A key press: SystemPlatform.OnKeyboardDown, then the focused gadget and its parents until one handles it;
        /// an unhandled Return clicks the active window's accept button.</summary>
        public bool KeyDown(Key key, KeyModifiers mods = KeyModifiers.None, uint unicode = 0)
        {
            SystemPlatform.RaiseKeyboardDown(mods, key, unicode);
            for (GUIBase g = ActiveGadget; g != null; g = g.parent)
                if (g.HandleKeyDown(key, mods, unicode))
                    return true;
            if (key == Key.RETURN && ActiveWindow is Window w && w.AcceptButtonID != null && w.FindGadget<Button>(w.AcceptButtonID) is Button accept)
            {
                accept.ClickButton();
                return true;
            }
            return false;
        }

        /// <summary>Types text into the focused gadget, one key press per character ('\b' is Backspace, '\n' Return).</summary>
        public void TypeText(string text)
        {
            foreach (char c in text)
                KeyDown(c switch
                {
                    '\b' => Key.BACKSPACE,
                    '\n' or '\r' => Key.RETURN,
                    '\t' => Key.TAB,
                    >= 'a' and <= 'z' => Key.A + (c - 'a'),
                    >= 'A' and <= 'Z' => Key.A + (c - 'A'),
                    _ => Key.None,
                }, KeyModifiers.None, c);
        }

        private static void SetMouse(GUIBase g, float x, float y)
        {
            MouseX = g.AbsoluteContentRect.x + x;
            MouseY = g.AbsoluteContentRect.y + y;
        }

        /// <summary>Moves the mouse to (x, y) in g's content area: OnLeave of the gadget left (its tooltips hide), then OnMouseMove and OnMouseOver.</summary>
        public void MouseMove(GUIBase g, float x, float y, eMouseButtons buttons = eMouseButtons.None)
        {
            SetMouse(g, x, y);
            if (hovered != g)
            {
                hovered?.MouseLeave(x, y);
                foreach (ToolTip t in Windows.OfType<ToolTip>())
                    Hide(t);
                hovered = g;
                g.MouseEnter(x, y);
            }
            g.OnMouseMove.Fire(h => h(x, y, buttons));
            g.OnMouseOver.Fire(h => h(x, y, buttons));
        }

        /// <summary>A click at (x, y) in g's content area: closes open menus it is not in, focuses g (unless in a menu),
        /// fires OnMouseDown, and for the left button clicks it (buttons, menu entries).</summary>
        public void Click(GUIBase g, float x = 0, float y = 0, eMouseButtons buttons = eMouseButtons.Left)
        {
            SetMouse(g, x, y);
            bool inMenu = g.Root is ContextMenu;
            if (!inMenu)
            {
                foreach (ContextMenu m in Windows.OfType<ContextMenu>().Where(m => m.RootMenu == m))
                    m.Close();
                SetFocus(g);
            }
            g.OnMouseDown.Fire(h => h(x, y, buttons));
            if (buttons.HasFlag(eMouseButtons.Left))
                g.Clicked(x, y);
        }

        public void RightClick(GUIBase g, float x = 0, float y = 0) => Click(g, x, y, eMouseButtons.Right);

        public void DoubleClick(GUIBase g, float x = 0, float y = 0)
        {
            SetMouse(g, x, y);
            g.OnMouseLeftDoubleClick.Fire(h => h(x, y, eMouseButtons.Left));
        }

        #endregion
    }

    public static class ImageManager
    {
        public static string IconImagePath => MacroExpansion.Expand("${current_skin}") + "/Images/";

        public static ImageRef Load(string path) => new ImageRef(MacroExpansion.Expand(path));

        /// <summary>Loads now and calls back at once; success is false when the file is missing.</summary>
        public static ImageRef Load(string path, Action<ImageRef, bool> onLoaded)
        {
            ImageRef image = Load(path);
            onLoaded(image, image.Exists);
            return image;
        }
    }
}
