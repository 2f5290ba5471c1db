// Analysis replacement: GML tokens and the tokenizer (spacing and comments kept so code prints back exactly).
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DalroMex.Feather.GML.Parser;
using SolbeTec.Resources;

namespace DalroMex.Feather.GML.Lexer;

public enum TokenType { Identifier, Keyword, Number, String, Operator, Preprocessor, PreprocessorNameConstant, PreprocessorContents, Constant, EndOfFile }

public sealed class Token
{
    /// <summary>The token's meaning: a string's text without quotes, otherwise the same as Text.</summary>
    public string Value { get; set; }
    /// <summary>The exact source text of the token.</summary>
    public string Text { get; set; }
    /// <summary>The spacing and comments before the token.</summary>
    public string Leading { get; set; } = "";
    public int Line { get; set; }
    public int Column { get; set; }
    public int Position { get; set; }
    public TokenType Type { get; set; }
    public ResourceBase Resource { get; set; }
    public Token MacroReference { get; set; }
    internal bool InMacro;
}

public class Tokenizer : IEnumerable<Token>
{
    internal static readonly HashSet<string> Keywords = new HashSet<string>
    {
        "var", "globalvar", "function", "return", "if", "else", "while", "for", "do", "until", "repeat", "switch", "case",
        "default", "break", "continue", "exit", "with", "enum", "static", "new", "delete", "constructor", "try", "catch",
        "finally", "throw", "and", "or", "not", "xor", "div", "mod", "then", "true", "false", "undefined"
    };

    private static readonly string[] Operators =
    {
        "??=", "<<=", ">>=", "==", "!=", "<=", ">=", "&&", "||", "^^", "++", "--", "+=", "-=", "*=", "/=", "%=", "|=", "&=",
        "^=", "<<", ">>", "??", ":=", "->"
    };

    private readonly List<Token> tokens = new();
    private readonly string src;
    private int pos, line = 1, lineStart;

    public Tokenizer(string source, ResourceBase resource, LintMessageCollection messages, FeatherProject project)
    {
        src = source ?? "";
        var lead = new StringBuilder();
        bool inMacro = false, lineHasCode = false;
        while (true)
        {
            int s = pos;
            if (pos >= src.Length)
            {
                Add(TokenType.EndOfFile, s, "", lead, resource, false);
                break;
            }
            char c = src[pos];
            if (c == '\n')
            {
                int p = pos - 1;
                if (p >= 0 && src[p] == '\r') p--;
                inMacro = inMacro && p >= 0 && src[p] == '\\';
                pos++;
                lead.Append(src, s, 1);
                line++;
                lineStart = pos;
                lineHasCode = false;
                continue;
            }
            if (char.IsWhiteSpace(c) || (c == '\\' && inMacro))
            {
                pos++;
                lead.Append(c);
                continue;
            }
            if (c == '/' && Peek(1) == '/')
            {
                while (pos < src.Length && src[pos] != '\n') pos++;
                lead.Append(src, s, pos - s);
                continue;
            }
            if (c == '/' && Peek(1) == '*')
            {
                int end = src.IndexOf("*/", pos + 2, System.StringComparison.Ordinal);
                pos = end < 0 ? src.Length : end + 2;
                for (int i = s; i < pos; i++)
                    if (src[i] == '\n') { line++; lineStart = i + 1; }
                lead.Append(src, s, pos - s);
                continue;
            }
            if (c == '#' && !lineHasCode)
            {
                while (pos < src.Length && (char.IsLetter(Peek(0)) || Peek(0) == '#')) pos++;
                string word = src.Substring(s, pos - s);
                if (word == "#macro")
                {
                    Add(TokenType.Preprocessor, s, word, lead, resource, false);
                    while (pos < src.Length && (Peek(0) == ' ' || Peek(0) == '\t')) lead.Append(src[pos++]);
                    int n = pos;
                    while (pos < src.Length && (char.IsLetterOrDigit(Peek(0)) || Peek(0) == '_' || Peek(0) == ':')) pos++;
                    Add(TokenType.PreprocessorNameConstant, n, src.Substring(n, pos - n), lead, resource, true);
                    inMacro = true;
                }
                else
                {
                    while (pos < src.Length && src[pos] != '\n' && src[pos] != '\r') pos++;
                    Add(TokenType.Preprocessor, s, src.Substring(s, pos - s), lead, resource, false);
                }
                lineHasCode = true;
                continue;
            }
            lineHasCode = true;
            if (char.IsLetter(c) || c == '_')
            {
                while (pos < src.Length && (char.IsLetterOrDigit(src[pos]) || src[pos] == '_')) pos++;
                string w = src.Substring(s, pos - s);
                Add(Keywords.Contains(w) ? TokenType.Keyword : TokenType.Identifier, s, w, lead, resource, inMacro);
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(Peek(1))) || (c == '$' && IsHex(Peek(1))))
            {
                pos++;
                while (pos < src.Length && (char.IsLetterOrDigit(src[pos]) || src[pos] == '_' || src[pos] == '.' && char.IsDigit(Peek(1)))) pos++;
                Add(TokenType.Number, s, src.Substring(s, pos - s), lead, resource, inMacro);
            }
            else if (c == '"' || ((c == '@' || c == '$') && Peek(1) == '"') || (c == '@' && Peek(1) == '\''))
            {
                bool verbatim = c == '@';
                int q = c == '"' ? pos : pos + 1;
                char quote = src[q];
                pos = q + 1;
                int l0 = line, c0 = s - lineStart + 1;
                while (true)
                {
                    if (pos >= src.Length || (!verbatim && src[pos] == '\n'))
                        throw new FatalParserException(new Token { Text = src.Substring(s, pos - s), Value = "\"", Line = l0, Column = c0, Position = s, Resource = resource, Type = TokenType.String }, "Unclosed string");
                    if (!verbatim && src[pos] == '\\') { pos += 2; continue; }
                    if (src[pos] == '\n') { line++; lineStart = pos + 1; }
                    if (src[pos++] == quote) break;
                }
                Add(TokenType.String, s, src.Substring(s, pos - s), lead, resource, inMacro, l0, c0).Value = src.Substring(q + 1, pos - q - 2);
            }
            else
            {
                string op = null;
                foreach (string o in Operators)
                    if (string.CompareOrdinal(src, pos, o, 0, o.Length) == 0) { op = o; break; }
                op ??= c.ToString();
                pos += op.Length;
                Add(TokenType.Operator, s, op, lead, resource, inMacro);
            }
        }
    }

    private char Peek(int o) => pos + o < src.Length ? src[pos + o] : '\0';

    private static bool IsHex(char c) => char.IsDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');

    private Token Add(TokenType type, int start, string text, StringBuilder lead, ResourceBase res, bool inMacro, int l = 0, int col = 0)
    {
        var t = new Token
        {
            Type = type, Text = text, Value = text, Leading = lead.ToString(), Position = start, Resource = res, InMacro = inMacro,
            Line = l > 0 ? l : line, Column = col > 0 ? col : start - lineStart + 1
        };
        lead.Clear();
        tokens.Add(t);
        return t;
    }

    public IEnumerator<Token> GetEnumerator() => tokens.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
