// IDE stand-in: the code editor's completion interface and its default provider (words of the document).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using YYCodeEditor.Text;

namespace YYCodeEditor
{
    public enum eSymbolType
    {
        Function, enum_name, MacroConstant, MacroName, module_name, symbol, sdk_proc_name, PreprocPragma, PreprocDirective, Delete, Unknown
    }

    public sealed class CodeCompItem
    {
        public CodeCompItem(eSymbolType type, string name, string args, string data)
        {
            Type = type;
            Name = name;
            Args = args;
            Data = data;
        }

        public eSymbolType Type { get; }
        public string Name { get; }
        public string Args { get; }
        public string Data { get; }

        public override string ToString() => Name + Args + (Data != null ? " : " + Data : "") + " [" + Type + "]";
    }

    public delegate void CompletionResultsCB(List<CodeCompItem> items);

    public interface IIntellisenseProvider
    {
        void RequestCodeCompletions(Document doc, string candidate, string context, TextPos wordPos, CompletionResultsCB callback);
        void InformSelectedItem(Document doc, CodeCompItem item);
    }

    /// <summary>The editor's default provider: the words of the document that start with the candidate.</summary>
    public sealed class SimpleISProvider : IIntellisenseProvider
    {
        public void RequestCodeCompletions(Document doc, string candidate, string context, TextPos wordPos, CompletionResultsCB callback)
        {
            callback(Regex.Matches(doc.GetText(), @"[A-Za-z_][A-Za-z0-9_]*")
                .Select(m => m.Value)
                .Where(w => w != candidate && w.StartsWith(candidate, StringComparison.OrdinalIgnoreCase))
                .Distinct()
                .OrderBy(w => w, StringComparer.Ordinal)
                .Select(w => new CodeCompItem(eSymbolType.Unknown, w, null, null))
                .ToList());
        }

        public void InformSelectedItem(Document doc, CodeCompItem item) { }
    }
}
