// Analysis replacement: the rename rewriter.
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Rewriting;
using DalroMex.Feather.Rule.Compiler;

namespace DalroMex.Feather.Rule.Rewriting;

/// <summary>Renames every token of a script that names the variable.</summary>
public class RenameIdentifierRewriter : RewriteVisitor
{
    private readonly GmlVariable oldVariable;
    private readonly string newName;

    public RenameIdentifierRewriter(GmlVariable oldVariable, string newName)
    {
        this.oldVariable = oldVariable;
        this.newName = newName;
    }

    public override Expression Visit(ScriptExpression e)
    {
        DidModifyAst = false;
        if (CurrentContext == null || oldVariable.Identifier == newName) return e;
        foreach (var (token, v) in CurrentContext.AnalyzeCopy(e))
            if (token.Value == oldVariable.Identifier && v.Equals(oldVariable))
            {
                token.Value = token.Text = newName;
                DidModifyAst = true;
            }
        return e;
    }

    public static bool IsIdentifierRenameable(string identifier, ResourceContext context)
    {
        return !string.IsNullOrEmpty(identifier) && !Tokenizer.Keywords.Contains(identifier)
            && identifier is not ("self" or "other" or "global" or "all" or "noone") && LanguageSpec.Spec.TypeOf(identifier) == null;
    }
}
