// IDE stand-in: the code editor panel (a gadget showing one DocumentView) and the "Code Editor 2" switch.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Events;
using SolbeTec.Graphics;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.TextEditor;
using YYCodeEditor;

namespace SolbeTec.GUI.Gadgets.TextEditor
{
    public partial class TextEditorPanel : GUIBase
    {
        /// <summary>Width of the line-number column, between the gutter plug-ins and the text.</summary>
        public const float LineNumberWidth = 32;

        public TextEditorPanel(DocumentView view) : base("text_editor")
        {
            DocumentView = view;
            view.Viewer = this;
            GutterPlugins = TextEditorManager.CreateGutterPlugins(this);
        }

        public DocumentView DocumentView { get; }
        public IReadOnlyList<IGutterPlugin> GutterPlugins { get; }
        public bool ActiveDebugView { get; set; }
        /// <summary>The first line shown (the vertical scroll position, in lines).</summary>
        public int TopLine { get; set; }
        public int FirstVisibleLine => TopLine;
        public int MaxVisibleLines { get; set; } = 40;
        public float HorizontalScrollValue { get; set; }
        public float VerticalScrollValue => TopLine * RowHeight;

        private float RowHeight => DocumentView.GetDocument().Settings.StyleConfig.LineHeight;

        public float GetGutterWidth(bool withPlugins) => LineNumberWidth + (withPlugins ? GutterPlugins.Sum(p => p.GetWidth(DocumentView)) : 0);

        /// <summary>
        /// Draws the visible lines (number and text), then calls RenderLine of the gutter plug-ins for each of them;
        /// all areas are relative to the content, and the full line area is as wide as the content.
        /// </summary>
        protected override void Render(TimeSpan dt, rect area)
        {
            var doc = DocumentView.GetDocument();
            float textLeft = GetGutterWidth(true) - HorizontalScrollValue;
            DocumentView.ResolveVisibleLineRange(TopLine, MaxVisibleLines, out int top, out int bottom);
            for (int line = top; line <= bottom; line++)
            {
                float y = (line - TopLine) * RowHeight;
                TextRenderer.DrawOrderedText((line + 1).ToString(), textLeft - LineNumberWidth, y, FontTTF.Default, eFontAlign.Left, eFontAlign.Top, Colour.Gray);
                TextRenderer.DrawOrderedText(doc.GetTextForLine(line), textLeft, y, FontTTF.Default, eFontAlign.Left, eFontAlign.Top, ContentColour);
            }
            for (int line = top; line <= bottom; line++)
            {
                float y = (line - TopLine) * RowHeight, left = 0;
                var full = new rect(0, y, area.w, RowHeight);
                foreach (var p in GutterPlugins)
                {
                    int w = p.GetWidth(DocumentView);
                    p.RenderLine(DocumentView, line, new rect(left, y, w, RowHeight), full, DocumentView.ReadOnly, 0);
                    left += w;
                }
            }
        }

        /// <summary>Typing into the focused panel: characters, Return, Backspace, Tab and the arrow keys.</summary>
        protected override bool KeyPressed(Key key, KeyModifiers mods, uint unicode)
        {
            if ((mods & (KeyModifiers.LeftControl | KeyModifiers.RightControl | KeyModifiers.LeftAlt | KeyModifiers.RightAlt)) != 0)
                return false;
            var pos = DocumentView.CursorPos;
            switch (key)
            {
                case Key.LEFT: DocumentView.SetCursor(pos.Line, pos.Column - 1); return true;
                case Key.RIGHT: DocumentView.SetCursor(pos.Line, pos.Column + 1); return true;
                case Key.UP: DocumentView.SetCursor(pos.Line - 1, pos.Column); return true;
                case Key.DOWN: DocumentView.SetCursor(pos.Line + 1, pos.Column); return true;
                case Key.RETURN: unicode = '\n'; break;
                case Key.BACKSPACE: unicode = '\b'; break;
                case Key.TAB: unicode = '\t'; break;
            }
            if (unicode == 0 || unicode < 32 && unicode != '\n' && unicode != '\b' && unicode != '\t')
                return false;
            DocumentView.TypeText(((char)unicode).ToString());
            return true;
        }

        /// <summary>Scrolls so the line is visible.</summary>
        public void ScrollToLine(int line)
        {
            if (line < TopLine)
                TopLine = line;
            else if (line >= TopLine + MaxVisibleLines)
                TopLine = line - MaxVisibleLines + 1;
        }

        /// <summary>
        /// Maps a position in the panel (x from the gutter's left, y from the top) to the text x (pixels from the text's left)
        /// and the line; cursorOffset gets the line's top (x) and bottom (y) relative to the position.
        /// </summary>
        public void ClipPosToCursorPos(int x, int y, out int col, out int line, point cursorOffset = null)
        {
            col = (int)(x - GetGutterWidth(true) + HorizontalScrollValue);
            line = (int)Math.Floor((y + VerticalScrollValue) / RowHeight);
            if (cursorOffset != null)
            {
                cursorOffset.x = line * RowHeight - VerticalScrollValue - y;
                cursorOffset.y = cursorOffset.x + RowHeight;
            }
        }

        /// <summary>The inverse of ClipPosToCursorPos: the panel position of the middle of a character (0-based line and column).</summary>
        public point CharPosToPanelPos(int line, int col)
        {
            float w = DocumentView.GetDocument().Settings.StyleConfig.CharWidth;
            return new point(GetGutterWidth(true) - HorizontalScrollValue + (col + 0.5f) * w, line * RowHeight - VerticalScrollValue + RowHeight / 2);
        }

        /// <summary>The dotted identifier path under the text x of a line ("a.b.c" ends at the hovered identifier); a "#rrggbb" keeps its '#'.</summary>
        public string GetVariableNameAtPosition(int line, int x)
        {
            string text = DocumentView.GetDocument().GetTextForLine(line);
            int pos = DocumentView.DisplayXToCharPos(x, line);
            if (pos < 0 || pos >= text.Length || !IsNameChar(text[pos]))
                return null;
            int start = pos, end = pos;
            while (start > 0 && (IsNameChar(text[start - 1]) || text[start - 1] == '.'))
                start--;
            while (end < text.Length && IsNameChar(text[end]))
                end++;
            if (start > 0 && text[start - 1] == '#')
                start--;
            return text.Substring(start, end - start).TrimStart('.');
        }

        private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>Takes the panel's tab out of its document window and destroys the panel.</summary>
        public void Close()
        {
            DocumentWindow.Of(this)?.RemoveTab(this);
            Destroy();
        }
    }
}

namespace SolbeTec.GUI.Gadgets.TextEditor2
{
    public sealed class EditorOptions
    {
        public readonly EventHook<Action<List<string>>> OnChange = new EventHook<Action<List<string>>>();
    }

    /// <summary>The switch of the second code editor, which the stand-in does not have.</summary>
    public static class TextEditorPanel
    {
        public const string EnabledKey = "cloud.Code Editor 2.Enabled";

        static TextEditorPanel()
        {
            PreferencesManager.OnChange.DoEveryTime(keys =>
            {
                var mine = keys.Where(k => k.StartsWith("cloud.Code Editor 2")).ToList();
                if (mine.Count > 0)
                    Options.OnChange.Fire(h => h(mine));
            });
        }

        public static bool IsEnabled => PreferencesManager.Get<bool>(EnabledKey);

        public static EditorOptions Options { get; } = new EditorOptions();
    }
}
