// Analysis replacement: tree rewriting and the reprinter (prints code back exactly).
using System.Collections.Generic;
using System.Text;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Visitors;

namespace DalroMex.Feather.GML.Rewriting;

/// <summary>A visitor that may change the tree it walks; by default it keeps every node.</summary>
public abstract class RewriteVisitor : IExpressionVisitor<Expression>
{
    public ResourceContext CurrentContext { get; set; }

    public bool DidModifyAst { get; protected set; }

    protected void All(List<Expression> list)
    {
        for (int i = 0; i < list.Count; i++) list[i] = list[i].Accept(this);
    }

    public virtual Expression Visit(ScriptExpression e) { All(e.Body); return e; }
    public virtual Expression Visit(BlockExpression e) { All(e.Body); return e; }
    public virtual Expression Visit(CallExpression e) { All(e.Arguments); return e; }
    public virtual Expression Visit(NumberExpression e) => e;
    public virtual Expression Visit(TokenExpression e) => e;
    public virtual Expression Visit(MacroExpression e) { All(e.Body); return e; }
}

public static class ReprintBuilder
{
    public static string Build(Expression e)
    {
        var list = new List<Token>();
        e.Collect(list);
        return Join(list, false);
    }

    /// <summary>Prints tokens as written, without the spacing before the first.</summary>
    public static string Build(IReadOnlyList<Token> tokens) => Join(tokens, true);

    private static string Join(IEnumerable<Token> tokens, bool trimFirst)
    {
        var sb = new StringBuilder();
        foreach (Token t in tokens)
        {
            if (!trimFirst) sb.Append(t.Leading);
            trimFirst = false;
            sb.Append(t.Text);
        }
        return sb.ToString();
    }
}
