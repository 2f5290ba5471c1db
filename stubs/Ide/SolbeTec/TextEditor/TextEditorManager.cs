// IDE stand-in: the code editor service (open documents, completion provider, gutter plug-ins).
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Events;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.Resources;
using YYCodeEditor;
using YYCodeEditor.Text;

namespace SolbeTec.TextEditor
{
    public enum eGutterPluginType { Decorations, GutterLines, FeatherTooltip }

    public interface IGutterPlugin
    {
        int Priority { get; }
        eGutterPluginType PluginType { get; }
        int GetWidth(DocumentView file);
        void Setup(DocumentView file, ResourceBase res, float left);
        bool RequiresRender(DocumentView file, ResourceBase res);
        void RenderLine(DocumentView file, int lineNumber, rect pluginArea, rect fullLineArea, bool readOnly, int foldedLines);
    }

    /// <summary>Holds the provider that completion requests go to.</summary>
    internal sealed class CodeCompletion
    {
        private IIntellisenseProvider m_ISProvider = new SimpleISProvider();

        public IIntellisenseProvider Provider => m_ISProvider;
    }

    public partial class CodeEditor
    {
        private static readonly CodeCompletion m_codeCompletion = new CodeCompletion();
        private readonly List<Document> documents = new List<Document>();

        public readonly EventHook<Action<Document>> OnDocumentAdded = new EventHook<Action<Document>>();

        public IEnumerable<Document> Documents => documents;

        public IIntellisenseProvider IntellisenseProvider => m_codeCompletion.Provider;

        /// <summary>The open document whose code belongs to r (its subresource, or its resource when it has none).</summary>
        public Document GetDocument(ResourceBase r) => documents.FirstOrDefault(d => (d.Subresource ?? d.Resource) == r);

        public Document OpenDocument(ResourceBase resource, ResourceBase subresource, string text, string sourceFile)
        {
            var doc = new Document(resource, subresource, text, sourceFile);
            documents.Add(doc);
            OnDocumentAdded.Fire(h => h(doc));
            return doc;
        }

        public void CloseDocument(Document doc)
        {
            documents.Remove(doc);
            foreach (var view in doc.Views)
                (view.Viewer as TextEditorPanel)?.Close();
        }

        /// <summary>Completions for the word before the cursor: context is the line's text before that word, pos the word's start.</summary>
        public List<CodeCompItem> RequestCompletions(DocumentView view)
        {
            string line = view.GetDocument().GetTextForLine(view.CursorPos.Line);
            int start = WordStart(line, view.CursorPos.Column);
            List<CodeCompItem> result = null;
            m_codeCompletion.Provider.RequestCodeCompletions(view.GetDocument(), line.Substring(start, view.CursorPos.Column - start),
                line.Substring(0, start), new TextPos(view.CursorPos.Line, start), items => result = items);
            return result;
        }

        /// <summary>Where the word (letters, digits, '_') that ends at column starts.</summary>
        internal static int WordStart(string line, int column)
        {
            while (column > 0 && (char.IsLetterOrDigit(line[column - 1]) || line[column - 1] == '_'))
                column--;
            return column;
        }
    }

    public static class TextEditorManager
    {
        private static readonly List<Type> gutterPluginTypes = new List<Type>();
        private static readonly HashSet<string> disabledGutterPlugins = new HashSet<string>();

        public static CodeEditor TheCodeEditor { get; } = new CodeEditor();

        /// <summary>Registers an IGutterPlugin class; each editor view opened afterwards gets its own instance.</summary>
        public static void RegisterGutterPlugin(Type type) => gutterPluginTypes.Add(type);

        public static void DisableGutterPlugin(string name, bool disable)
        {
            if (disable)
                disabledGutterPlugins.Add(name);
            else
                disabledGutterPlugins.Remove(name);
        }

        public static bool IsGutterPluginDisabled(string name) => disabledGutterPlugins.Contains(name);

        /// <summary>Creates the registered gutter plug-ins for a view shown by a panel and calls Setup once on each.</summary>
        internal static List<IGutterPlugin> CreateGutterPlugins(TextEditorPanel panel)
        {
            var view = panel.DocumentView;
            var doc = view.GetDocument();
            var plugins = gutterPluginTypes.Where(t => !IsGutterPluginDisabled(t.Name))
                .Select(t => (IGutterPlugin)Activator.CreateInstance(t)).OrderBy(p => p.Priority).ToList();
            float left = 0;
            foreach (var p in plugins)
            {
                p.Setup(view, doc.Subresource ?? doc.Resource, left);
                left += p.GetWidth(view);
            }
            return plugins;
        }
    }
}
