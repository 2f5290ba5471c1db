// Analysis replacement: a shallow GML parser (brackets, calls, numbers, #macro, the rest as tokens).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;

namespace DalroMex.Feather.GML.Parser;

public class FatalParserException : Exception
{
    public FatalParserException(Token token, string message) : base(message) { Token = token; }

    public Token Token { get; }
}

public class Parser
{
    private readonly List<Token> toks;
    private int i;

    public Parser(IEnumerable<Token> tokens, LintMessageCollection messages) { toks = tokens.ToList(); }

    public ScriptExpression ParseScript() => new ScriptExpression { Body = Items(null, false), EndToken = toks[i] };

    private static string Closer(string open) => open == "(" ? ")" : open == "[" ? "]" : "}";

    private List<Expression> Items(Token opener, bool stopAtComma)
    {
        var list = new List<Expression>();
        while (true)
        {
            Token t = toks[i];
            if (t.Type == TokenType.EndOfFile)
            {
                if (opener != null) throw new FatalParserException(opener, "Unclosed '" + opener.Text + "'");
                return list;
            }
            if (t.Type == TokenType.Operator && (t.Text == ")" || t.Text == "]" || t.Text == "}"))
            {
                if (opener != null && t.Text == Closer(opener.Text)) return list;
                throw new FatalParserException(t, "Unexpected '" + t.Text + "'");
            }
            if (stopAtComma && t.Text == ",") return list;
            list.Add(Item(list));
        }
    }

    private Expression Item(List<Expression> prev)
    {
        Token t = toks[i++];
        if (t.Type == TokenType.Number) return new NumberExpression { Token = t, Value = ParseNumber(t.Text) };
        if (t.Type == TokenType.Preprocessor && t.Text == "#macro")
        {
            var m = new MacroExpression { Keyword = t, Name = toks[i++], Body = new List<Expression>() };
            while (toks[i].InMacro) m.Body.Add(Item(m.Body));
            return m;
        }
        if (t.Type != TokenType.Operator) return new TokenExpression { Token = t };
        if (t.Text == "{" || t.Text == "[" || (t.Text == "(" && !(prev.LastOrDefault() is TokenExpression { Token.Type: TokenType.Identifier })))
        {
            List<Expression> body = Items(t, false);
            return new BlockExpression { StartToken = t, Body = body, EndToken = toks[i++] };
        }
        if (t.Text != "(") return new TokenExpression { Token = t };
        var call = new CallExpression { FunctionToken = ((TokenExpression)prev[^1]).Token, StartToken = t };
        prev.RemoveAt(prev.Count - 1);
        while (true)
        {
            List<Expression> arg = Items(t, true);
            Token sep = toks[i++];
            if (sep.Text == "," || arg.Count > 0 || call.Separators.Count > 0)
                call.Arguments.Add(arg.Count == 1 ? arg[0] : new BlockExpression { Body = arg });
            if (sep.Text != ",")
            {
                call.EndToken = sep;
                return call;
            }
            call.Separators.Add(sep);
        }
    }

    internal static double ParseNumber(string s)
    {
        s = s.Replace("_", "");
        try
        {
            if (s.StartsWith("0x") || s.StartsWith("$")) return Convert.ToInt64(s.Substring(s[0] == '$' ? 1 : 2), 16);
            if (s.StartsWith("0b")) return Convert.ToInt64(s.Substring(2), 2);
            return double.Parse(s, CultureInfo.InvariantCulture);
        }
        catch (Exception) { return 0; }
    }
}
