// Analysis replacement: the syntax tree of the shallow parser.
using System.Collections.Generic;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Visitors;

namespace DalroMex.Feather.GML.Parser.Expressions;

public abstract class Expression
{
    public abstract T Accept<T>(IExpressionVisitor<T> visitor);

    /// <summary>Adds the expression's tokens in source order.</summary>
    internal abstract void Collect(List<Token> into);

    internal static void Collect(IEnumerable<Expression> list, List<Token> into)
    {
        foreach (Expression e in list) e.Collect(into);
    }
}

public sealed class ScriptExpression : Expression
{
    public List<Expression> Body { get; set; }
    public Token EndToken { get; set; }
    public override T Accept<T>(IExpressionVisitor<T> v) => v.Visit(this);
    internal override void Collect(List<Token> into) { Collect(Body, into); into.Add(EndToken); }
}

/// <summary>Items between "{ }", "( )" or "[ ]" (a code block, a struct literal, an enum body, a group), or without brackets (a call argument of several items).</summary>
public sealed class BlockExpression : Expression
{
    public Token StartToken { get; set; }
    public Token EndToken { get; set; }
    public List<Expression> Body { get; set; }
    public override T Accept<T>(IExpressionVisitor<T> v) => v.Visit(this);

    internal override void Collect(List<Token> into)
    {
        if (StartToken != null) into.Add(StartToken);
        Collect(Body, into);
        if (EndToken != null) into.Add(EndToken);
    }
}

public sealed class CallExpression : Expression
{
    public Token FunctionToken { get; set; }
    public Token StartToken { get; set; }
    public Token EndToken { get; set; }
    public List<Expression> Arguments { get; } = new();
    public List<Token> Separators { get; } = new();
    public override T Accept<T>(IExpressionVisitor<T> v) => v.Visit(this);

    internal override void Collect(List<Token> into)
    {
        into.Add(FunctionToken);
        into.Add(StartToken);
        for (int i = 0; i < Arguments.Count; i++)
        {
            Arguments[i].Collect(into);
            if (i < Separators.Count) into.Add(Separators[i]);
        }
        into.Add(EndToken);
    }
}

public sealed class NumberExpression : Expression
{
    public Token Token { get; set; }
    public double Value { get; set; }
    public override T Accept<T>(IExpressionVisitor<T> v) => v.Visit(this);
    internal override void Collect(List<Token> into) => into.Add(Token);
}

public sealed class TokenExpression : Expression
{
    public Token Token { get; set; }
    public override T Accept<T>(IExpressionVisitor<T> v) => v.Visit(this);
    internal override void Collect(List<Token> into) => into.Add(Token);
}

/// <summary>"#macro NAME body" up to the end of its line.</summary>
public sealed class MacroExpression : Expression
{
    public Token Keyword { get; set; }
    public Token Name { get; set; }
    public List<Expression> Body { get; set; }
    public override T Accept<T>(IExpressionVisitor<T> v) => v.Visit(this);
    internal override void Collect(List<Token> into) { into.Add(Keyword); into.Add(Name); Collect(Body, into); }
}
