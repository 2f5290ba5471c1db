/*
 * Reads and replaces the text of a resource that has an open editor document. TryCreate gives an
 * instance only when the code editor returns a document for the resource, so Path and GetContents
 * come from that document and not from disk. SetContents rewrites the whole buffer through the
 * first writable view and marks the document modified. It then recolours the document, moves focus
 * to its editor panel, raises a change on the subresource or resource, and drops the resource's
 * FileCache entry.
 */
using System;
using System.Linq;
using YYCodeEditor;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using DalroMex.Feather;
using DalroMex.Feather.GUI;

namespace Feather.Ui
{
    public sealed class ActiveDocumentHandler : DocumentHandler
    {
        private readonly Document document;

        public override string Path
        {
            get
            {
                return document.SourceFile;
            }
        }

        private ActiveDocumentHandler(ResourceBase resource, Document document) : base(resource)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public override string GetContents()
        {
            return document.GetText();
        }

        public override void SetContents(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Only a view that is not read-only may be edited. With none, the call returns
            // silently, leaving the text, the modified flag and the cache unchanged.
            DocumentView documentView = document.Views.FirstOrDefault(x => !x.ReadOnly);

            if (documentView == null)
            {
                return;
            }

            // Splitting on '\n' and trimming '\r' gives the same lines for LF and CRLF input, e.g.
            // "a\r\nb" becomes ["a", "b"]. A trailing newline yields a final empty line.
            string[] lines = value.Split('\n');
            for (int i = 0; i < lines.Length; i++)
                lines[i] = lines[i].TrimEnd('\r');

            // Every old line is deleted and the new ones are inserted between BeginEdit and
            // EndEdit, so the whole replacement is bracketed as one edit on that view.
            var textEditInfo = documentView.BeginEdit(false);
            document.TextBuffer.DeleteLines(0, document.GetLineCount());
            document.TextBuffer.InsertLines(0, lines);
            documentView.EndEdit(textEditInfo);

            document.Modified = true;
            document.RecolourChangedLines();

            var viewer = documentView.Viewer;

            if (viewer is SolbeTec.GUI.Gadgets.TextEditor.TextEditorPanel focusable)
            {
                // The focus change is run through UiDispatcher.Invoke and not directly on this
                // call's thread.
                UiDispatcher.Invoke(() =>
                {
                    FeatherModule.Instance.Ide.WindowManager.SetFocus(focusable, true, false, false);
                });
            }

            // After we update the active script in the IDE, trigger an OnChanged event so that other things are notified
            if (document.Subresource != null)
                document.Subresource.Throw_Change("SetContents", null, true);
            else if (document.Resource != null)
                document.Resource.Throw_Change("SetContents", null, true);

            // Invalidate cached file contents so GetContents returns the updated text on the next property access
            FileCache.Remove(Resource);
        }

        public static ActiveDocumentHandler? TryCreate(ResourceBase resource)
        {
            Document document = TextEditorManager.TheCodeEditor.GetDocument(resource);

            if (document == null)
            {
                return null;
            }

            return new ActiveDocumentHandler(resource, document);
        }
    }
}
