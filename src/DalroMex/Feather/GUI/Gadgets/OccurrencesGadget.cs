/*
 * Shows a 420 by 32 pixel bar, pinned to the top right, that steps through tokens where a variable
 * occurs, with a label giving the current position and the total. The static Open closes any
 * existing bar, then builds one only for a non-empty list, attaches it to the current workspace
 * and keeps it in Active. Previous and Next move a shared index and jump to the selected token.
 * Escape, the close button or losing the parent all route to the static Close, which disposes
 * Active and clears it.
 */
using System;
using System.Collections.Generic;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using Core.CoreOS.System;
using Core.CoreOS.Input;
using System.Xml;
using DalroMex.Feather.Utility;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.Rule.Compiler;

namespace DalroMex.Feather.GUI.Gadgets
{
    public sealed class OccurrencesGadget : GUIBase, IGadget, IDisposable
    {
        /// <summary>
        /// Starts at zero, so the label first shows result 1. GotoNext lets it grow past Count, so
        /// every read reduces it modulo Count.
        /// </summary>
        private int index;
        private readonly IReadOnlyList<Token> searchResults;

        public GmlVariable Target { get; }

        private Label LabelOccurrences => FindGadget<Label>("LabelOccurrences", true);
        private Button ButtonPrevious => FindGadget<Button>("ButtonPrevious", true);
        private Button ButtonNext => FindGadget<Button>("ButtonNext", true);
        private Button ButtonClose => FindGadget<Button>("ButtonClose", true);

        public OccurrencesGadget(GmlVariable target, IReadOnlyList<Token> searchResults) : base("occurrences")
        {
            if (target is null) throw new ArgumentNullException(nameof(target));
            if (searchResults is null) throw new ArgumentNullException(nameof(searchResults));

            // The layout must be added before the button and label properties are read, since
            // those properties look up these named children.
            LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("OccurrencesGadget"));
            LayoutCreated();

            Top = new GUIAlignmentInput(0, eGUIAlignmentMode.eGUIAlignemntMode_Pixels, false);
            Right = new GUIAlignmentInput(0, eGUIAlignmentMode.eGUIAlignemntMode_Pixels, false);
            Width = new GUIAlignmentInput(420, eGUIAlignmentMode.eGUIAlignemntMode_Pixels, false);
            Height = new GUIAlignmentInput(32, eGUIAlignmentMode.eGUIAlignemntMode_Pixels, false);

            ButtonPrevious.OnButtonClick.DoEveryTime(GotoPrevious);
            ButtonNext.OnButtonClick.DoEveryTime(GotoNext);
            ButtonClose.OnButtonClick.DoEveryTime(Close);

            OnSetParent.DoEveryTime(HandleOnSetParent);
            // This is a static platform event and the handler holds this gadget, so Dispose must
            // detach it.
            SystemPlatform.OnKeyboardDown += HandleKeyDown;

            this.Target = target;
            this.searchResults = searchResults;
            // Both fields are set first because UpdateLayout reads them and takes index modulo
            // Count, so the list must be non-empty, which Open ensures.
            UpdateLayout();
        }

        public void GotoPrevious()
        {
            // With 3 results, index 0 becomes -1 and wraps to 2. After GotoNext has left index at
            // 4, it becomes 3, and the modulo below selects result 0.
            if (--index < 0)
            {
                index = searchResults.Count - 1;
            }

            DocumentUtility.GoToToken(searchResults[index % searchResults.Count]);

            UpdateLayout();
        }

        public void GotoNext()
        {
            // Pre-increments, then wraps: with 3 results, index 2 becomes 3, and 3 % 3 selects the
            // first token again.
            DocumentUtility.GoToToken(searchResults[++index % searchResults.Count]);

            UpdateLayout();
        }

        private void UpdateLayout()
        {
            // The label receives three arguments: the variable name, the one-based position of the
            // result that index selects, and the total number of results.
            LabelOccurrences.LocalisationArguments = new[] { Target.ToString(), (index % searchResults.Count + 1).ToString(), searchResults.Count.ToString() };
        }

        private void HandleKeyDown(
            int _window,
            KeyModifiers _mod,
            uint _scancode,
            Key _sym,
            bool _isRepeat,
            uint _unicode
        ) {
            // Only Escape is handled; every other key is ignored.
            switch (_sym)
            {
                case Key.kVK_Escape:
                    Close();
                    break;
            }
        }

        private void HandleOnSetParent(GUIBase _newparent)
        {
            // Being detached from a parent by any route closes the gadget.
            if (_newparent is null)
            {
                Close();
            }
        }

        /// <summary>
        /// IGadget layout loading and saving is handed entirely to LayoutManager.
        /// </summary>
        public void Load(XmlElement _node)
        {
            LayoutManager.BasicLoad<OccurrencesGadget>(this, _node);
        }

        public void AddLayout(XmlElement _node, LayoutInstanceID _layout)
        {
            LayoutManager.BasicAddLayout<OccurrencesGadget>(this, _node, _layout, true);
        }

        public XmlElement Save(XmlElement _parentNode, XmlDocument _document)
        {
            XmlElement node = LayoutManager.SaveGadget(this, _parentNode, _document);
            LayoutManager.SaveContents(this, node, _document);
            return node;
        }

        public void Dispose()
        {
            // Handlers are removed before the gadget is detached, so HandleOnSetParent is no
            // longer subscribed when the parent changes.
            ButtonPrevious.OnButtonClick.Remove(GotoPrevious);
            ButtonNext.OnButtonClick.Remove(GotoNext);
            ButtonClose.OnButtonClick.Remove(Close);

            OnSetParent.Remove(HandleOnSetParent);
            SystemPlatform.OnKeyboardDown -= HandleKeyDown;

            Active.RemoveFromParent();
        }

        public static OccurrencesGadget Active { get; private set; }

        public static void Open(GmlVariable target, IReadOnlyList<Token> searchResults)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (searchResults == null) throw new ArgumentNullException(nameof(searchResults));

            // Closing first replaces any gadget that is already open.
            Close();

            // An empty list leaves nothing open, which also keeps UpdateLayout from taking a
            // modulo by zero.
            if (searchResults.Count > 0)
            {
                Active = new OccurrencesGadget(target, searchResults);

                var menuClient = FeatherModule.Instance.Ide.WindowManager.CurrentWorkspace.TabPanel;

                //If we have any sub-clients in the workspace, add it as a gadget to the first window. Else, if we only have one window, add it to that
                if (menuClient.ChildWindows.Count > 0)
                {
                    menuClient.ChildWindows[0].AddWindow(Active);
                }
                else
                {
                    menuClient.AddChildGadget(Active);
                }
            }
        }

        public static void Close()
        {
            // With nothing open, the null-conditional call does nothing, and Active stays null.
            Active?.Dispose();
            Active = null;
        }
    }
}
