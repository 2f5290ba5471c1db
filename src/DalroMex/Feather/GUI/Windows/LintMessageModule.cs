using DalroMex.Feather.GUI.Gadgets;
using DalroMex.Feather.GUI.Gutter;

using SolbeTec;
using SolbeTec.App;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.TextEditor2;
using SolbeTec.GUI.Menus.TopMenu;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Misc;
using SolbeTec.Model.Tabs;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.Utils;
using SolbeTec.User.UserPrefs;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using System;
using System.Collections.Generic;
using System.Xml;

namespace DalroMex.Feather.GUI.Windows
{
    /// <summary>
    /// LintMessageModule allows Lint Messages to be displayed in the GUI
    /// </summary>
    [Module("Lint Messages", "Displays Lint Messages from Feather")]
    internal sealed class LintMessageModule : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Get the <see cref="LintMessageModule"/> instance
        /// </summary>
        public static LintMessageModule Instance { get; private set; }
        /// <summary>
        /// Get the <see cref="SolbeTec.GUI.Gadgets.Window"/> object for the Lint Messages window
        /// </summary>
        private static Window window;
        /// <summary>
        /// The list box showing the Lint Messages
        /// </summary>
        private static MessagesListBox messageListBox;
        /// <summary>A TextBox to filter messages</summary>
        private static TextBox textBoxMessageFilter;
        /// <summary>
        /// A Toggle button for clearing the message filter text
        /// </summary>
        private static Button buttonMessageFilterCancel;

        /// <summary>A Toggle button for showing/hiding error messages</summary>
        private static ToggleButton buttonErrorsFilter;
        private static ToggleButton buttonWarningsFilter;
        private static ToggleButton buttonSuggestionsFilter;

        /// <summary>A Toggle button for sorting messages by code</summary>
        private static ToggleButton buttonSortByCode;
        private static ToggleButton buttonSortByMessage;
        private static ToggleButton buttonSortByResource;

        private bool isDirty;
        /// <summary>
        /// Get the <see cref="ModulePackage"/> object for the Lint Messages window
        /// </summary>
        public ModulePackage Package { get; private set; }


        public void Initialise(ModulePackage package)
        {
            // do not let it be opened in conjunction with the new text editr
            if (TextEditorPanel.IsEnabled)
            {
                // With the new text editor enabled the diagnostics panel is shown instead and this
                // module deactivates itself, so nothing below is registered.
                Command.execute("show_diagnostics");
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                return;
            }

            // A second Initialise call, as when a saved layout is reloaded, goes to the existing
            // instance so the command and shortcuts are not registered twice.
            if (Instance != null)
            {
                // we may need to load the layout...
                if (package.Params != null && package.Params.Length > 0)
                {
                    XmlNode xmlNode = package.Params[0] as XmlNode;

                    if (xmlNode != null)
                        Instance.LoadLayout(xmlNode, package);
                }
            }
            else
            {
                Instance = this;
                Package = package;

                // register the command that shows the window...
                Command.add(new CommandCall_NoReturn(() => CreateWindow(true)), "feather_lint_messages_show", "", "Shows Lint Messages");

                // and register the shortcut (regardless of whether the window is up or not)
                Hotkey hotkey = KeyboardShortcutManager.GetHotkeyByName("feather_lint_messages_show");
                if (hotkey != null)
                    KeyboardShortcutManager.RegisterShortcut(new GlobalShortcut(hotkey, () => Command.execute("feather_lint_messages_show")));
                else
                    Log.WriteLine(eLog.ERROR, "Error registering shortcut in LintMessageModule - hotkey was null");

                // if we're being laoded from a saved layout then load the relevant info...
                if (package.Params != null && package.Params.Length > 0)
                {
                    XmlNode xmlNode = package.Params[0] as XmlNode;

                    if (xmlNode != null)
                        LoadLayout(xmlNode, package);
                }
                
                // The returned array may be null when the intellisense feature is off;
                // RemoveShortcuts accepts null.
                m_shortcuts ??= AddShortcuts();

                // create the window
                if (window == null)
                    WindowManager.OnPostLayout.DoOnce(new PostLayoutEvent(() => CreateWindow(true)));
            }
        }

        /// <summary>
        /// Updates the module
        /// </summary>
        public void Refresh()
        {
            // Nothing is marked dirty while no window exists, so RefreshUi stays idle until
            // CreateWindow sets the flag.
            if (window == null)
                return;

            MessageHighlighter.Refresh(false);

            isDirty = true;
        }

        /// <summary>
        /// Closes/disposes of the module
        /// </summary>
        public void Close()
        {
            // The array is cleared after removal so a second Close cannot unregister the same
            // shortcuts again; they are removed even when no window exists.
            RemoveShortcuts(m_shortcuts);
            m_shortcuts = null;

            if (window == null)
                return;

            window.Close();
        }


        /// <summary>
        /// Sets the sorting method for the listbox
        /// </summary>
        /// <param name="sortBy">The <see cref="LintMessageSortBy"/> object to sort by</param>
        /// <seealso cref="MessagesListBox.SortByMethod"/>
        private void SetSortBy(LintMessageSortBy sortBy)
        {
            ToggleButton targetButton;
            // Ascending and descending variants share one button; any other value leaves every
            // button released.
            switch (sortBy)
            {
                case LintMessageSortBy.Code:
                case LintMessageSortBy.CodeDescending:
                    targetButton = buttonSortByCode;
                    break;
                case LintMessageSortBy.Message:
                case LintMessageSortBy.MessageDescending:
                    targetButton = buttonSortByMessage;
                    break;
                case LintMessageSortBy.Resource:
                case LintMessageSortBy.ResourceDescending:
                    targetButton = buttonSortByResource;
                    break;
                default:
                    targetButton = null;
                    break;
            }

            // Each button is updated, so at most one stays pressed and the others revert to the up
            // arrow.
            SetSortByButton(buttonSortByCode, targetButton, sortBy);
            SetSortByButton(buttonSortByMessage, targetButton, sortBy);
            SetSortByButton(buttonSortByResource, targetButton, sortBy);

            // The list box keeps the current order; the sort button handlers read it back to
            // toggle direction.
            messageListBox.SortByMethod = sortBy;
        }

        private void SetSortByButton(ToggleButton button, ToggleButton targetButton, LintMessageSortBy sortBy)
        {
            bool descending;
            if (button == targetButton)
            {
                button.Pressed = true;
                // Only the pressed button can show a down arrow, and only for a descending order.
                descending = sortBy == LintMessageSortBy.CodeDescending || sortBy == LintMessageSortBy.MessageDescending || sortBy == LintMessageSortBy.ResourceDescending;
            }
            else
            {
                button.Pressed = false;
                descending = false;
            }
            button.Icon = (descending ? "ArrowDown.png" : "ArrowUp.png");
        }

        /// <summary>
        /// Creates the window
        /// </summary>
        private void CreateWindow(bool dock)
        {
            // ensure feather is enabled
            if (!FeatherModule.Instance.IsEnabled)
            {
                // When Feather is disabled the window is never created, and Close returns early
                // because the window is null.
                Close();
                return;
            }

            // Marks the list for rebuild on the next RefreshUi, both for a new window and when an
            // existing one is brought forward.
            isDirty = true;

            // if the window is already here then reference it
            if (window != null)
            {
                if (window.Docked)
                    Package.WindowManager.ActivateDockedWindow(window);
                else
                    Package.WindowManager.SetFocus(window);
            }
            else
            {
                // create the window
                window = (Window)Package.WindowManager.CreateLayout("LintMessagesWindow")[0];
                // The gadget fields are static, so they are all nulled when the window is
                // destroyed; the null checks in Refresh, RefreshUi and the commands depend on
                // this.
                window.OnDestroyed.DoEveryTime(s =>
                {
                    window = null;
                    messageListBox = null;
                    textBoxMessageFilter = null;
                    buttonMessageFilterCancel = null;
                    buttonErrorsFilter = null;
                    buttonWarningsFilter = null;
                    buttonSuggestionsFilter = null;
                    buttonSortByCode = null;
                    buttonSortByMessage = null;
                    buttonSortByResource = null;
                });

                Grid headerGrid = window.FindGadget<Grid>("HeaderGrid");
                ScrollPanel errorsPanel = window.FindGadget<ScrollPanel>("ErrorsPanel");

                messageListBox = new MessagesListBox(headerGrid, errorsPanel) {StyleName = "feather_lint_messages"};
                errorsPanel.AddChildGadget(messageListBox);

                // message filter inputbox
                textBoxMessageFilter = window.FindGadget<TextBox>("TextBoxMessageFilter");
                // The filter is applied only on input completion, not on each keystroke.
                textBoxMessageFilter.OnInputComplete.DoEveryTime(query => messageListBox.FilterText = query);
                // clear message fitler button
                buttonMessageFilterCancel = window.FindGadget<Button>("ButtonCancelTextFilter");
                // Both the text box and the list box filter are cleared, keeping the box and the
                // list in step.
                buttonMessageFilterCancel.OnButtonClick.DoEveryTime(() =>
                {
                    textBoxMessageFilter.Text = string.Empty;
                    messageListBox.FilterText = string.Empty;
                });

                // toggle error visibility
                buttonErrorsFilter = window.FindGadget<ToggleButton>("ButtonErrorsFilter");
                // A pressed filter button shows that severity; the list box flag is its inverse,
                // meaning hide.
                buttonErrorsFilter.OnButtonClick.DoEveryTime(() => messageListBox.FilterErrors = !buttonErrorsFilter.Pressed);
                // toggle warning visibility
                buttonWarningsFilter = window.FindGadget<ToggleButton>("ButtonWarningsFilter");
                buttonWarningsFilter.OnButtonClick.DoEveryTime(() => messageListBox.FilterWarns = !buttonWarningsFilter.Pressed);
                // toggle suggestion visibility
                buttonSuggestionsFilter = window.FindGadget<ToggleButton>("ButtonSuggestionsFilter");
                buttonSuggestionsFilter.OnButtonClick.DoEveryTime(() => messageListBox.FilterSuggestions = !buttonSuggestionsFilter.Pressed);

                // set initial labels...
                buttonErrorsFilter.Label = "0 Errors";
                // These labels hold until the first RefreshUi replaces them with real counts.
                buttonWarningsFilter.Label = "0 Warnings";
                buttonSuggestionsFilter.Label = "0 Suggestions";

                // code sorting
                buttonSortByCode = window.FindGadget<ToggleButton>("ButtonSortByCode");
                // Clicking the active descending sort switches it to ascending; any other state,
                // including another column, selects descending.
                buttonSortByCode.OnButtonClick.DoEveryTime(() => SetSortBy(messageListBox.SortByMethod == LintMessageSortBy.CodeDescending ? LintMessageSortBy.Code : LintMessageSortBy.CodeDescending));
                // message sorting
                buttonSortByMessage = window.FindGadget<ToggleButton>("ButtonSortByMessage");
                buttonSortByMessage.OnButtonClick.DoEveryTime(() => SetSortBy(messageListBox.SortByMethod == LintMessageSortBy.MessageDescending ? LintMessageSortBy.Message : LintMessageSortBy.MessageDescending));
                // resource sorting
                buttonSortByResource = window.FindGadget<ToggleButton>("ButtonSortByResource");
                buttonSortByResource.OnButtonClick.DoEveryTime(() => SetSortBy(messageListBox.SortByMethod == LintMessageSortBy.ResourceDescending ? LintMessageSortBy.Resource : LintMessageSortBy.ResourceDescending));
                
                // The window is added before SetSortBy and docking, and the sort buttons must be
                // found before SetSortBy uses them.
                Package.WindowManager.AddWindow(window, false, false);

                // New windows always start sorted by resource ascending; this order is not saved
                // with the layout.
                SetSortBy(LintMessageSortBy.Resource);

                // dock the window
                if (dock)
                {
                    // The panel shares the unique dock's "Diagnostics" tab, creating it if missing
                    // or renaming it to this window's title.
                    IDockContainer container = Package.WindowManager.GetDock(eDockContainerType.UNIQUE, -1, default(Guid));
                    int dockIndex = container.FindDockTab("Diagnostics");
                    if (dockIndex == -1)
                        dockIndex = container.CreateTab(window.LocaliseTitle, "Diagnostics");
                    else
                        container.RenameDockTab(dockIndex, window.LocaliseTitle);
                    container.DockGadget(window, dockIndex, false, -1, true);
                }

                // register for a save call in case we close the project
                ProjectLayout.RegisterForSave(window, FeatherModule.Instance, SaveLayout, "feather_lint_messages_initialized");
                m_shortcuts ??= AddShortcuts();
            }

            // Runs on every call, including when an existing window is only brought into focus.
            MessageHighlighter.Refresh(false);
        }


        // SHORTCUTS
        private SolbeTec.KeyboardShortcuts.Shortcut[] m_shortcuts;

        /// <summary>
        /// Adds key shortcuts for the module
        /// </summary>
        /// <returns>The shortcuts for the module (needed when destroying a module)</returns>
        private SolbeTec.KeyboardShortcuts.Shortcut[] AddShortcuts()
        {
            List<SolbeTec.KeyboardShortcuts.Shortcut> shortcuts = new List<SolbeTec.KeyboardShortcuts.Shortcut>();

            // not interested in it if autocomplete is disabled
            if (!IDE.IsFeatureEnabled("intellisense"))
                return null;

            Hotkey hotkey = KeyboardShortcutManager.GetHotkeyByName("Copy");
            shortcuts.Add(BuildShortcut(hotkey, new System.Action(this.CopySelectedMessagesToClipboard), "Copy"));

            hotkey = KeyboardShortcutManager.GetHotkeyByName("Select All");
            shortcuts.Add(BuildShortcut(hotkey, new System.Action(this.SelectAllMessages), "Select All"));
            
            // remove the undefined shortcuts
            shortcuts.RemoveAll(shortcut => shortcut == null);

            return shortcuts.ToArray();
        }

        /// <summary>
        /// Builds and registers a shortcut scoped to this module
        /// </summary>
        /// <returns>The registered shortcut, or null if it could not be built</returns>
        private SolbeTec.KeyboardShortcuts.Shortcut BuildShortcut(Hotkey hotkey, System.Action action, string hotkeyName)
        {
            // A missing hotkey is logged and skipped so the other shortcuts can still register.
            if (hotkey == null)
            {
                Log.WriteLine(eLog.ERROR, $"Error registering shortcut '{hotkeyName}' in {nameof(LintMessageModule)} - Hotkey not found");
                return null;
            }

            if (action == null)
            {
                Log.WriteLine(eLog.ERROR, $"Error registering shortcut '{hotkeyName}' in {nameof(LintMessageModule)} - Action is required");
                return null;
            }

            // The shortcut is scoped to this module, which acts as the shortcut context.
            ModuleShortcut shortcut = new ModuleShortcut(hotkey, action, this);
            KeyboardShortcutManager.RegisterShortcut(shortcut);
            return shortcut;
        }

        /// <summary>
        /// Removes the current set of shortcuts
        /// </summary>
        private void RemoveShortcuts(SolbeTec.KeyboardShortcuts.Shortcut[] shortcuts)
        {
            if (shortcuts == null)
                return;

            foreach (SolbeTec.KeyboardShortcuts.Shortcut shortcut in shortcuts)
            {
                if (!KeyboardShortcutManager.UnregisterShortcut(shortcut))
                    SolbeTec.Core.Utils.Log.WriteLine(SolbeTec.Core.Utils.eLog.ERROR, "Error removing shortcut from LintMessageModule");
            }
        }

        /// <summary>
        /// Selects all messages (scoped to the window and within a module)
        /// </summary>
        [PluginFunction("feather_lint_message_select_all", "", "Selects all Lint Messages", "command")]
        public void SelectAllMessages()
        {
            messageListBox?.SelectAll();
        }

        /// <summary>
        /// Copies all selected Lint Messages to the Clipboard
        /// </summary>
        [PluginFunction("feather_lint_message_copy", "", "Copy all selected Lint Messages", "command")]
        public void CopySelectedMessagesToClipboard()
        {
            messageListBox?.CopySelectedMessagesToClipboard();
        }


        /// <inheritdoc/>
        public void RefreshUi()
        {
            // Runs only after Refresh or CreateWindow marks the list dirty and while the window
            // exists.
            if (!isDirty || messageListBox == null)
                return;

            if (FeatherRuntime.Project == null)
            {
                // With no project loaded the list is emptied, and the flag stays set so the list
                // rebuilds once a project appears.
                messageListBox.Clear();
                return;
            }

            messageListBox.Refresh(true);

            // notify GUI to refresh itself, without this the above would only take effect when the focus onto it
            UiDispatcher.Invoke(delegate
            {
                messageListBox.DirtyLayout();

                // "N0" formats the count with group separators, so 1234 shows as "1,234 Errors"
                // under an en-US culture.
                buttonErrorsFilter.Label = messageListBox.ErrorCount.ToString("N0") + " Errors";
                buttonWarningsFilter.Label = messageListBox.WarnCount.ToString("N0") + " Warnings";
                buttonSuggestionsFilter.Label = messageListBox.SuggestionCount.ToString("N0") + " Suggestions";
            });

            // The flag is cleared before the dispatched label update has necessarily run.
            isDirty = false;
        }
        
        /// <summary>
        /// Function to save a prefs record for the window
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="parentNode"></param>
        private void SaveLayout(XmlDocument xmlDoc, XmlElement parentNode)
        {
            // Saves only the window's placement; filters and sort order are not saved.
            new WindowInfo(window, "Window").SaveLayout(xmlDoc, parentNode);
        }


        /// <summary>
        /// Loads a layout file
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="package"></param>
        private void LoadLayout(XmlNode xmlNode, ModulePackage package)
        {
            WindowInfo winInfo = new WindowInfo("Window");
            XmlNode windowNode = winInfo.LoadLayout(xmlNode);
            // A null node means the layout holds no window record, so nothing is created or moved.
            if (windowNode != null)
            {
                // if we're getting a restore call on a project load, but for some reason the window isn't already there, then create it
                if (window == null)
                    CreateWindow(false);

                // CreateWindow leaves the window null when Feather is disabled.
                if (window != null)
                {
                    // dock back in its previous place if applicable
                    package.RestoreDockState(window);

                    // move/resize to the restored position
                    window.Left = winInfo.left;
                    window.Top = winInfo.top;
                    window.Width = winInfo.width;
                    window.Height = winInfo.height;
                }
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {

        }
    }
}
