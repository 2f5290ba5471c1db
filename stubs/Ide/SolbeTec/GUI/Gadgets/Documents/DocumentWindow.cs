// IDE stand-in: the document windows that hold code editor panels in tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Documents
{
    public enum eDocumentType { Code }

    public sealed class DocumentTabItem
    {
        internal DocumentTabItem(DocumentWindow window, TextEditorPanel panel)
        {
            Window = window;
            TabPanel = panel;
        }

        public DocumentWindow Window { get; }
        public GUIBase TabPanel { get; }

        /// <summary>The tab whose editor shows the code of r (the document's subresource, or its resource).</summary>
        public static DocumentTabItem FindDocumentTab(ResourceBase r, eDocumentType type, bool b, TabItem parent)
        {
            return DocumentWindow.All.SelectMany(w => w.GetActiveTabControl().Tabs).FirstOrDefault(t =>
            {
                var doc = ((TextEditorPanel)t.TabPanel).DocumentView.GetDocument();
                return (doc.Subresource ?? doc.Resource) == r;
            });
        }

        public void ActivateTab() => Window.ActivateTab(this);
    }

    public sealed class DocumentTabControl
    {
        public List<DocumentTabItem> Tabs { get; } = new List<DocumentTabItem>();
        public DocumentTabItem ActiveTab { get; internal set; }
    }

    /// <summary>A window of the workspace for one resource's code, with a tab per document; the active tab's panel is its child gadget.</summary>
    public partial class DocumentWindow : Window
    {
        private readonly DocumentTabControl tabs = new DocumentTabControl();

        internal static readonly List<DocumentWindow> All = new List<DocumentWindow>();

        public DocumentWindow(ResourceBase resource)
        {
            Resource = resource;
            LocaliseTitle = resource.name;
            All.Add(this);
            WindowManager.Instance.CurrentWorkspace.TabPanel.AddChildGadget(this);
        }

        public ResourceBase Resource { get; }

        public DocumentTabControl GetActiveTabControl() => tabs;

        public static DocumentWindow Of(TextEditorPanel panel) => All.FirstOrDefault(w => w.tabs.Tabs.Any(t => t.TabPanel == panel));

        public DocumentTabItem AddTab(TextEditorPanel panel)
        {
            var tab = new DocumentTabItem(this, panel);
            tabs.Tabs.Add(tab);
            return tab;
        }

        /// <summary>Shows the tab's panel, makes this window the active one and focuses the panel.</summary>
        public void ActivateTab(DocumentTabItem tab)
        {
            if (tabs.ActiveTab != tab)
            {
                tabs.ActiveTab?.TabPanel.RemoveFromParent();
                tabs.ActiveTab = tab;
                AddChildGadget(tab.TabPanel);
            }
            WindowManager.Instance.SetFocus(tab.TabPanel);
        }

        public void RemoveTab(TextEditorPanel panel)
        {
            var tab = tabs.Tabs.First(t => t.TabPanel == panel);
            tabs.Tabs.Remove(tab);
            if (tabs.ActiveTab == tab)
            {
                panel.RemoveFromParent();
                tabs.ActiveTab = null;
                if (tabs.Tabs.Count > 0)
                    ActivateTab(tabs.Tabs[0]);
            }
            if (tabs.Tabs.Count == 0)
            {
                All.Remove(this);
                Close();
            }
        }
    }
}
