// IDE stand-in: the code editor's document (text as lines) and its views (cursor, edits, events).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalroMex.CodeCompose;
using SolbeTec.Events;
using SolbeTec.Graphics;
using SolbeTec.Resources;
using YYCodeEditor.Commands;

namespace YYCodeEditor
{
    public sealed class StyleConfig
    {
        /// <summary>Fixed text metrics of the stand-in editor (the font's), in pixels.</summary>
        public float LineHeight = FontTTF.Height;
        public float CharWidth = FontTTF.CharWidth;
    }

    public sealed class DocumentSettings
    {
        public StyleConfig StyleConfig { get; } = new StyleConfig();
    }

    public sealed class TextBuffer
    {
        private readonly List<string> lines;

        internal TextBuffer(List<string> lines) { this.lines = lines; }

        public void DeleteLines(int start, int count) { lock (lines) lines.RemoveRange(start, count); }

        public void InsertLines(int start, string[] newLines) { lock (lines) lines.InsertRange(start, newLines); }
    }

    public partial class Document
    {
        internal readonly List<string> Lines;
        private readonly List<DocumentView> views = new List<DocumentView>();

        public Document(ResourceBase resource, ResourceBase subresource, string text, string sourceFile)
        {
            Resource = resource;
            Subresource = subresource;
            SourceFile = sourceFile;
            Lines = (text ?? "").Replace("\r\n", "\n").Split('\n').ToList();
            TextBuffer = new TextBuffer(Lines);
        }

        public ResourceBase Resource { get; }
        public ResourceBase Subresource { get; }
        public string SourceFile { get; set; }
        public TextBuffer TextBuffer { get; }
        public bool Modified { get; set; }
        public DocumentSettings Settings { get; } = new DocumentSettings();
        public IEnumerable<DocumentView> Views => views;
        public readonly EventHook<Action<DocumentView>> OnDocumentChanged = new EventHook<Action<DocumentView>>();

        public DocumentView AddView(bool readOnly)
        {
            var view = new DocumentView(this, readOnly);
            views.Add(view);
            return view;
        }

        public string GetText() { lock (Lines) return string.Join("\n", Lines); }

        public string GetTextForLine(int line) { lock (Lines) return Lines[line]; }

        public int GetLineCount() { lock (Lines) return Lines.Count; }

        public int GetLineLength(int line, bool includeNewline)
        {
            lock (Lines) return Lines[line].Length + (includeNewline && line < Lines.Count - 1 ? 1 : 0);
        }

        public float CharPosToDisplayX(int charPos, int line, bool b) => charPos * Settings.StyleConfig.CharWidth;

        /// <summary>The stand-in has no syntax colouring, so there is nothing to recolour.</summary>
        public void RecolourChangedLines() { }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SourceFile));
            File.WriteAllText(SourceFile, GetText());
            Modified = false;
            CodePublisher.OnParseFile.Fire(h => h(Subresource ?? Resource, SourceFile));
        }
    }

    public sealed class CursorPos
    {
        public int Line { get; set; }
        public int Column { get; set; }
    }

    /// <summary>Line is 0-based; Column is 1-based, as the gutter plug-ins read it.</summary>
    public sealed class CursorMovedArgs
    {
        public int Line { get; set; }
        public int Column { get; set; }
    }

    public partial class DocumentView
    {
        private static int nextViewId;
        private readonly Document document;
        private int editDepth;

        internal DocumentView(Document document, bool readOnly)
        {
            this.document = document;
            ReadOnly = readOnly;
            ViewId = ++nextViewId;
        }

        public int ViewId { get; }
        public bool ReadOnly { get; set; }
        /// <summary>The TextEditorPanel that shows this view.</summary>
        public object Viewer { get; set; }
        public CursorPos CursorPos { get; } = new CursorPos();
        public eCommand CurrentCommand { get; private set; }
        public readonly EventHook<Action<DocumentView, CursorMovedArgs>> OnCursorMoved = new EventHook<Action<DocumentView, CursorMovedArgs>>();
        public readonly EventHook<Action<DocumentView>> OnSelectionChanged = new EventHook<Action<DocumentView>>();

        public Document GetDocument() => document;

        public int BeginEdit(bool b)
        {
            CurrentCommand = eCommand.ReplaceContext;
            return ++editDepth;
        }

        public void EndEdit(int edit)
        {
            editDepth = edit - 1;
            if (editDepth > 0)
                return;
            lock (document.Lines)
                if (document.Lines.Count == 0)
                    document.Lines.Add("");
            document.OnDocumentChanged.Fire(h => h(this));
            SetCursor(CursorPos.Line, CursorPos.Column, CurrentCommand);
        }

        /// <summary>Goes to the text found at line and col as if selecting it: the cursor ends after it.</summary>
        public void GotoPositionInEditor(string text, int line, int col) => SetCursor(line, col + (text?.Length ?? 0));

        public void SetCursor(int line, int col) => SetCursor(line, col, eCommand.CursorMove);

        private void SetCursor(int line, int col, eCommand command)
        {
            CurrentCommand = command;
            CursorPos.Line = Math.Clamp(line, 0, document.GetLineCount() - 1);
            CursorPos.Column = Math.Clamp(col, 0, document.GetLineLength(CursorPos.Line, false));
            (Viewer as SolbeTec.GUI.Gadgets.TextEditor.TextEditorPanel)?.ScrollToLine(CursorPos.Line);
            var args = new CursorMovedArgs { Line = CursorPos.Line, Column = CursorPos.Column + 1 };
            OnCursorMoved.Fire(h => h(this, args));
        }

        /// <summary>Types text at the cursor, one key at a time: "\n" splits the line, "\b" deletes the character before the cursor.</summary>
        public void TypeText(string text)
        {
            if (ReadOnly)
                return;
            foreach (char c in text)
            {
                if (c == '\r')
                    continue;
                int line = CursorPos.Line, col = CursorPos.Column;
                eCommand command;
                lock (document.Lines)
                {
                    string s = document.Lines[line];
                    if (c == '\n')
                    {
                        command = col == s.Length ? eCommand.InsertLn : eCommand.SplitLn;
                        document.Lines[line] = s.Substring(0, col);
                        document.Lines.Insert(line + 1, s.Substring(col));
                        line++;
                        col = 0;
                    }
                    else if (c == '\b')
                    {
                        command = eCommand.Deletion;
                        if (col > 0)
                            document.Lines[line] = s.Remove(--col, 1);
                        else if (line > 0)
                        {
                            col = document.Lines[line - 1].Length;
                            document.Lines[line - 1] += s;
                            document.Lines.RemoveAt(line--);
                        }
                    }
                    else
                    {
                        command = c == '\t' ? eCommand.InsertTabulation : eCommand.InsertText;
                        document.Lines[line] = s.Insert(col++, c.ToString());
                    }
                }
                document.Modified = true;
                CurrentCommand = command;
                document.OnDocumentChanged.Fire(h => h(this));
                SetCursor(line, col, command);
            }
        }

        public int DisplayXToCharPos(int x, int line)
        {
            if (x < 0 || line < 0 || line >= document.GetLineCount())
                return -1;
            return Math.Min((int)(x / document.Settings.StyleConfig.CharWidth), document.GetLineLength(line, false));
        }

        public void ResolveVisibleLineRange(int topLine, int maxLines, out int top, out int bottom)
        {
            top = topLine;
            bottom = Math.Min(topLine + maxLines, document.GetLineCount()) - 1;
        }

        /// <summary>The stand-in editor does not fold code.</summary>
        public bool IsLineCollapsed(int line) => false;

        public int GetVisibleLineIndex(int line) => line;
    }
}

namespace YYCodeEditor.Commands
{
    public enum eCommand
    {
        None, CursorMove, InsertText, InsertChar, InsertTabulation, OverwriteChar, InsertLn, SplitLn, Deletion,
        GenericUndo, ReplaceLnRange, ReplaceLn, ReplaceContext
    }
}

namespace YYCodeEditor.Text
{
    public struct TextPos
    {
        public TextPos(int line, int column) { Line = line; Column = column; }
        public int Line;
        public int Column;
    }
}
