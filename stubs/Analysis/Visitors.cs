// Analysis replacement: visitors of the syntax tree.
using System.Collections.Generic;
using DalroMex.Feather.GML.Parser.Expressions;

namespace DalroMex.Feather.GML.Parser.Visitors;

public interface IExpressionVisitor<T>
{
    T Visit(ScriptExpression e);
    T Visit(BlockExpression e);
    T Visit(CallExpression e);
    T Visit(NumberExpression e);
    T Visit(TokenExpression e);
    T Visit(MacroExpression e);
}

/// <summary>Walks a context's tree; each Visit goes on into the children.</summary>
public abstract class ContextualVisitor : IExpressionVisitor<int>
{
    protected ContextualVisitor(ResourceContext context) { }

    private int All(IEnumerable<Expression> list)
    {
        foreach (Expression e in list) e.Accept(this);
        return 0;
    }

    public virtual int Visit(ScriptExpression e) => All(e.Body);
    public virtual int Visit(BlockExpression e) => All(e.Body);
    public virtual int Visit(CallExpression e) => All(e.Arguments);
    public virtual int Visit(NumberExpression e) => 0;
    public virtual int Visit(TokenExpression e) => 0;
    public virtual int Visit(MacroExpression e) => All(e.Body);
}
