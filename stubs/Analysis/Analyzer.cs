// Analysis replacement: the analysis of one script's code: declarations and scopes, what each name means, and the lint rules.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DalroMex.Feather.Config;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Rewriting;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.Rule.Rewriting;

namespace DalroMex.Feather;

/// <summary>
/// Build declares what the code declares (functions, locals, instance variables, structs, enums, macros, globals);
/// after the project merges the declarations of all contexts, Resolve finds what each name means and runs the rules.
/// </summary>
internal sealed class Analyzer
{
    private enum Mode { Statement, Expression, Struct }

    private static readonly HashSet<string> AssignOps = new() { "=", "+=", "-=", "*=", "/=", "%=", "|=", "&=", "^=", "??=", "<<=", ">>=", ":=" };
    private static readonly HashSet<string> ExprKeywords = new() { "true", "false", "undefined", "new", "and", "or", "not", "xor", "div", "mod" };

    private readonly ResourceContext top;
    private readonly FeatherProject project;
    private LintMessageCollection msgs;
    private ScriptExpression tree;
    private FatalParserException fatal;
    private ContextMetadata topMeta;
    private int structs;
    private readonly List<QuickFixAction> fixes = new();
    private readonly List<(Token, GmlVariable)> refs = new();
    private readonly Dictionary<BlockExpression, ResourceContext> roles = new();
    private readonly Dictionary<Token, ResourceContext> fnAt = new();
    private readonly Dictionary<Expression, (GmlVariable Var, Token Start, int Depth)> chains = new();
    private readonly List<GmlVariable> declared = new();
    private readonly List<(GmlVariable Var, List<Expression> Items, int At)> typeFix = new();
    private readonly List<(ResourceContext Fn, List<Expression> Items, int At)> returns = new();
    private readonly Dictionary<ResourceContext, List<(Token Name, List<Expression> Items, int At, bool Force)>> assigns = new();
    private readonly HashSet<BlockExpression> loopBodies = new(), switchBodies = new();
    private readonly HashSet<string> external = new();
    private readonly Dictionary<string, GmlVariable> selfDecls = new(), globalDecls = new(), projectDecls = new();
    private readonly List<GmlMacro> macros = new();

    public Analyzer(ResourceContext top)
    {
        this.top = top;
        project = top.Project;
    }

    private ContextMetadata M(ResourceContext c) => c == top ? topMeta : c.Meta;

    public void Build(string text)
    {
        var m = new LintMessageCollection(project);
        ScriptExpression t = null;
        try { t = new Parser(new Tokenizer(text, top.Container, m, project), m).ParseScript(); }
        catch (FatalParserException e) { fatal = e; }
        Build(t, m);
    }

    public void Build(ScriptExpression t, LintMessageCollection m)
    {
        tree = t;
        msgs = m ?? new LintMessageCollection(project);
        topMeta = new ContextMetadata(top);
        if (t != null)
        {
            Declare(t.Body, top, Mode.Statement, null);
            FinishAssigns(top);
        }
        foreach (var (v, items, at) in typeFix) v.Type = Infer(items, at);
        foreach (var g in returns.GroupBy(r => r.Fn))
            if (!M(g.Key).IsConstructor)
                M(g.Key).ReturnType = new GmlCompositeType(g.Select(r => Infer(r.Items, r.At)).GroupBy(x => x.ToString()).Select(x => x.First()));
        foreach (ResourceContext f in fnAt.Values)
            if (!f.Meta.IsConstructor && !f.Meta.Documentation.ReturnType.Type.IsOnly(eGmlType.Any))
                f.Meta.ReturnType = f.Meta.Documentation.ReturnType.Type;
        if (top.Self == top) topMeta.InstanceVariables = selfDecls;
        top.Meta = topMeta;
        top.Tree = t;
        top.SelfDecls = selfDecls;
        top.GlobalDecls = globalDecls;
        top.ProjectDecls = projectDecls;
        top.MacroDecls = macros;
    }

    public void Resolve()
    {
        if (fatal != null) msgs.Report("GM1100", fatal.Token, null, top.Name);
        if (tree != null) Walk(tree.Body, top, 0, 0, Mode.Statement, null);
        Naming();
        msgs.Sort();
        top.QuickFixes = fixes;
        top.References = refs;
        top.ExternalNames = external;
        top.Messages = msgs;
    }

    #region Declarations

    private void Declare(List<Expression> items, ResourceContext fn, Mode mode, ResourceContext sc)
    {
        bool key = true;
        for (int i = 0; i < items.Count; i++)
        {
            Expression e = items[i];
            Token t = Tok(e);
            string s = t?.Text;
            if (mode == Mode.Struct && key && IsKey(t) && Is(At(items, i + 1), ":"))
            {
                var field = new GmlVariable(t.Value, null, sc, VariableKind.Field, t);
                if (sc.Meta.InstanceVariables.TryAdd(t.Value, field)) typeFix.Add((field, items, i + 2));
                key = false;
                i++;
                continue;
            }
            if (s == ",") key = true;
            switch (e)
            {
                case MacroExpression mac:
                    macros.Add(new GmlMacro { Name = mac.Name.Text, BodyTokens = Tokens(mac.Body) });
                    Add(projectDecls, new GmlVariable(mac.Name.Text, null, project.Global, VariableKind.Macro, mac.Name));
                    continue;
                case BlockExpression b when Brace(b):
                    if (mode != Mode.Statement || StructPos(items, i)) DeclareStruct(b, NameBefore(items, i), fn);
                    else Declare(b.Body, fn, Mode.Statement, null);
                    continue;
                case BlockExpression g:
                    Declare(g.Body, fn, Mode.Expression, null);
                    continue;
                case CallExpression c:
                    foreach (Expression a in c.Arguments) Declare(Items(a), fn, Mode.Expression, null);
                    continue;
            }
            if (t == null) continue;
            if (s == "function")
            {
                i = DeclareFunction(items, i, fn, mode == Mode.Struct ? sc : null);
                continue;
            }
            if (s == "var")
            {
                DeclareList(items, i + 1, fn, false);
                continue;
            }
            if (mode != Mode.Statement) continue;
            if (s == "globalvar") DeclareList(items, i + 1, fn, true);
            else if (s == "return") returns.Add((fn, items, i + 1));
            else if (s == "static" && Ident(At(items, i + 1)) is Token sn)
            {
                var sv = new GmlVariable(sn.Text, null, fn, VariableKind.Static, sn);
                if (Add(M(fn).InstanceVariables, sv) && IsAssign(At(items, i + 2))) typeFix.Add((sv, items, i + 3));
            }
            else if (s == "enum" && Ident(At(items, i + 1)) is Token en && At(items, i + 2) is BlockExpression eb)
            {
                DeclareEnum(en, eb);
                i += 2;
            }
            else if (t.Type == TokenType.Identifier && s is "self" or "global" && Is(At(items, i + 1), ".") && Ident(At(items, i + 2)) is Token f && IsAssign(At(items, i + 3)))
            {
                if (s == "self") Assigns(fn).Add((f, items, i + 4, true));
                else
                {
                    var gv = new GmlVariable(f.Text, null, project.Global, VariableKind.Global, f);
                    if (globalDecls.TryAdd(f.Text, gv)) typeFix.Add((gv, items, i + 4));
                }
                i += 2;
            }
            else if (t.Type == TokenType.Identifier && IsAssign(At(items, i + 1)) && !IsOp(At(items, i - 1)) && !(Tok(At(items, i - 1))?.Text is "var" or "static" or "globalvar"))
                Assigns(fn).Add((t, items, i + 2, false));
        }
    }

    private void DeclareList(List<Expression> items, int k, ResourceContext fn, bool global)
    {
        while (Ident(At(items, k)) is Token n)
        {
            var v = new GmlVariable(n.Text, null, global ? project.Global : fn, global ? VariableKind.Global : VariableKind.Local, n);
            if (global)
            {
                globalDecls.TryAdd(n.Text, v);
                projectDecls.TryAdd(n.Text, v);
            }
            else if (M(fn).Locals.TryGetValue(n.Text, out var old) && old.Kind == VariableKind.Local)
                msgs.Report("GM2044", n, null, top.Name, n.Text);
            else
                Add(M(fn).Locals, v);
            int m = k + 1;
            if (IsAssign(At(items, m)))
            {
                typeFix.Add((v, items, m + 1));
                m = SkipExpression(items, m + 1);
            }
            if (!Is(At(items, m), ",")) return;
            k = m + 1;
        }
    }

    /// <summary>The index of the ',' or ';' that ends the expression starting at m, or of the item that starts the next statement.</summary>
    private static int SkipExpression(List<Expression> items, int m)
    {
        bool prev = false;
        for (; m < items.Count; m++)
        {
            Expression e = items[m];
            Token t = Tok(e);
            if (t?.Text is "," or ";") return m;
            if (t?.Text == "function")
            {
                while (m + 1 < items.Count && !(items[m] is BlockExpression)) m++;
                prev = true;
                continue;
            }
            if (t?.Type == TokenType.Keyword && !ExprKeywords.Contains(t.Text)) return m;
            bool operand = e is CallExpression || e is NumberExpression || t?.Type is TokenType.Identifier or TokenType.String || t?.Text is "true" or "false" or "undefined";
            if (operand && prev) return m;
            prev = operand || e is BlockExpression;
        }
        return m;
    }

    private int DeclareFunction(List<Expression> items, int i, ResourceContext fn, ResourceContext structSelf)
    {
        int j = i + 1;
        Token nameTok = null;
        List<List<Expression>> ps;
        if (At(items, j) is CallExpression c)
        {
            nameTok = c.FunctionToken;
            ps = c.Arguments.Select(Items).ToList();
        }
        else if (At(items, j) is BlockExpression { StartToken.Text: "(" } g) ps = Split(g.Body);
        else return i;
        j++;
        if (Is(At(items, j), ":") && At(items, j + 1) is CallExpression) j += 2;
        bool ctor = Is(At(items, j), "constructor");
        if (ctor) j++;
        if (At(items, j) is not BlockExpression body || !Brace(body)) return i;
        string name = nameTok?.Text ?? NameBefore(items, i) ?? "";
        var f = new ResourceContext(project, ctor ? ContextType.Constructor : ContextType.Function, name, top.Container, fn, (fn.Key, name.Length > 0 ? name : "$" + M(fn).functions.Count))
        {
            self = structSelf, Start = Tok(items[i]), End = body.EndToken, Tree = body
        };
        if (ctor) f.self = f;
        ContextMetadata m = f.Meta;
        m.IsConstructor = ctor;
        m.Documentation = JsDoc.Parse(StatementStart(items, i).Leading);
        m.ReturnType = ctor ? new GmlCompositeType(new[] { new GmlType(eGmlType.Struct, null, f) }) : GmlCompositeType.Of(eGmlType.Undefined);
        M(fn).functions.Add(f);
        fnAt[f.Start] = f;
        roles[body] = f;
        foreach (List<Expression> p in ps)
        {
            Token pn = p.Select(Tok).FirstOrDefault(x => x?.Type == TokenType.Identifier);
            if (pn == null) continue;
            int eq = p.FindIndex(x => Is(x, "="));
            GmlCompositeType docType = m.Documentation.Parameters.FirstOrDefault(d => d.Name == pn.Text)?.Type;
            var type = eq < 0 && docType != null && !docType.IsOnly(eGmlType.Any) ? docType
                : new GmlCompositeType(new[] { eq < 0 ? new GmlType(eGmlType.Any) : Infer(p, eq + 1) });
            Add(m.Locals, new GmlVariable(pn.Text, type.Types.First(), f, VariableKind.Parameter, pn));
            m.parameters.Add(new ContextMetadata.NamedParameter
            {
                Name = pn.Text, DisplayName = pn.Text, Type = type, IsOptional = eq >= 0, Default = eq < 0 ? null : ReprintBuilder.Build(Tokens(p.Skip(eq + 1)))
            });
        }
        Declare(body.Body, f, Mode.Statement, null);
        FinishAssigns(f);
        if (nameTok != null)
        {
            var type = new GmlType(eGmlType.Callable, null, f);
            if (fn == top && top.Type == ContextType.Script) Add(projectDecls, new GmlVariable(name, type, project.Global, VariableKind.Function, nameTok));
            else AddSelf(fn, nameTok, VariableKind.Function, type, null, 0);
        }
        return j;
    }

    private void DeclareStruct(BlockExpression b, string name, ResourceContext fn)
    {
        var sc = new ResourceContext(project, ContextType.Struct, name ?? "", top.Container, fn, (fn.Key, "{}" + (name ?? (structs++).ToString())))
        {
            Start = b.StartToken, End = b.EndToken, Tree = b
        };
        sc.self = sc;
        roles[b] = sc;
        Declare(b.Body, fn, Mode.Struct, sc);
    }

    private void DeclareEnum(Token name, BlockExpression b)
    {
        var ec = new ResourceContext(project, ContextType.Enum, name.Text, top.Container, top, ("enum", name.Text)) { Start = b.StartToken, End = b.EndToken, Tree = b };
        ec.self = ec;
        roles[b] = ec;
        bool expect = true;
        foreach (Expression x in b.Body)
        {
            if (expect && Ident(x) is Token mt) Add(ec.Meta.InstanceVariables, new GmlVariable(mt.Text, new GmlType(eGmlType.Real), ec, VariableKind.EnumMember, mt));
            expect = Is(x, ",");
        }
        Add(projectDecls, new GmlVariable(name.Text, new GmlType(eGmlType.Struct, null, ec), project.Global, VariableKind.Enum, name));
    }

    private List<(Token Name, List<Expression> Items, int At, bool Force)> Assigns(ResourceContext fn)
    {
        if (!assigns.TryGetValue(fn, out var list)) assigns[fn] = list = new();
        return list;
    }

    /// <summary>Assignments to names that are not locals, statics, globals or built-ins declare instance variables of "self".</summary>
    private void FinishAssigns(ResourceContext fn)
    {
        if (!assigns.TryGetValue(fn, out var list)) return;
        foreach (var (n, items, at, force) in list)
        {
            string s = n.Text;
            if (force || !(M(fn).Locals.ContainsKey(s) || M(fn).InstanceVariables.ContainsKey(s) || globalDecls.ContainsKey(s) || LanguageSpec.Spec.TryGetVariable(s, out _)
                           || project.Symbols.TryGetValue(s, out var sym) && sym.Kind == VariableKind.Global))
                AddSelf(fn, n, VariableKind.Instance, null, items, at);
        }
    }

    private void AddSelf(ResourceContext fn, Token name, VariableKind kind, GmlType type, List<Expression> items, int at)
    {
        ResourceContext owner = fn;
        while (owner != top && owner.self == null) owner = owner.ParentContext;
        bool onTop = owner == top;
        ResourceContext ctx = onTop ? top.Self : owner.self;
        var v = new GmlVariable(name.Text, type, ctx, kind, name);
        if (Add(onTop ? selfDecls : ctx.Meta.InstanceVariables, v) && items != null) typeFix.Add((v, items, at));
    }

    private bool Add(Dictionary<string, GmlVariable> dict, GmlVariable v)
    {
        if (!dict.TryAdd(v.Identifier, v)) return false;
        declared.Add(v);
        return true;
    }

    private GmlType Infer(List<Expression> items, int at)
    {
        Expression e = At(items, at);
        Token t = Tok(e);
        if (e == null || t?.Text is ";" or ",") return new GmlType(eGmlType.Undefined);
        if (e is NumberExpression || t?.Text == "-" && At(items, at + 1) is NumberExpression) return new GmlType(eGmlType.Real);
        if (e is BlockExpression b)
            return Brace(b) ? new GmlType(eGmlType.Struct, null, roles.GetValueOrDefault(b)) : new GmlType(b.StartToken?.Text == "[" ? eGmlType.Array : eGmlType.Any);
        if (e is CallExpression c)
            return LanguageSpec.Spec.TryGetFunction(c.FunctionToken.Text, out var sf) ? sf.ReturnType.Types.First() : new GmlType(eGmlType.Any);
        if (t == null) return new GmlType(eGmlType.Any);
        if (t.Type == TokenType.String) return new GmlType(eGmlType.String);
        if (t.Text == "new" && At(items, at + 1) is CallExpression nc) return new GmlType(eGmlType.Struct, nc.FunctionToken.Text);
        return t.Text switch
        {
            "true" or "false" => new GmlType(eGmlType.Bool),
            "undefined" => new GmlType(eGmlType.Undefined),
            "function" => new GmlType(eGmlType.Callable, null, fnAt.GetValueOrDefault(t)),
            _ => LanguageSpec.Spec.TryGetConstant(t.Text, out var k) ? k.ToRuntimeType()
                : LanguageSpec.Spec.TryGetVariable(t.Text, out var bv) ? bv.Type : new GmlType(eGmlType.Any)
        };
    }

    #endregion

    #region Resolution and rules

    private void Walk(List<Expression> items, ResourceContext fn, int loops, int sw, Mode mode, ResourceContext sc)
    {
        bool key = true, inline = false;
        for (int i = 0; i < items.Count; i++)
        {
            Expression e = items[i];
            Token t = Tok(e);
            string s = t?.Text;
            int l = loops + (inline ? 1 : 0);
            if (mode == Mode.Struct && key && IsKey(t) && Is(At(items, i + 1), ":"))
            {
                Ref(t, sc.Meta.InstanceVariables.GetValueOrDefault(t.Value));
                key = false;
                i++;
                continue;
            }
            if (s == ",") key = true;
            if (s == ";") inline = false;
            switch (e)
            {
                case MacroExpression mac:
                    Ref(mac.Name, top.Lookup(mac.Name.Text));
                    Walk(mac.Body, top, 0, 0, Mode.Expression, null);
                    continue;
                case CallExpression c:
                    Name(items, i, c.FunctionToken, fn, true);
                    foreach (Expression a in c.Arguments) Walk(Items(a), fn, l, sw, Mode.Expression, null);
                    continue;
                case BlockExpression b when Brace(b):
                    if (!roles.TryGetValue(b, out var r)) Walk(b.Body, fn, loopBodies.Contains(b) ? l + 1 : l, switchBodies.Contains(b) ? sw + 1 : sw, Mode.Statement, null);
                    else if (r.Type == ContextType.Struct) Walk(b.Body, fn, l, sw, Mode.Struct, r);
                    continue;
                case BlockExpression g:
                    Walk(g.Body, fn, l, sw, Mode.Expression, null);
                    continue;
            }
            if (t == null) continue;
            if (t.Type == TokenType.Identifier)
            {
                Name(items, i, t, fn, false);
                continue;
            }
            switch (s)
            {
                case "while":
                case "for":
                case "repeat":
                case "with":
                case "do":
                    if (At(items, s == "do" ? i + 1 : i + 2) is BlockExpression lb && Brace(lb)) loopBodies.Add(lb);
                    else inline = true;
                    break;
                case "switch":
                    if (At(items, i + 2) is BlockExpression sb) switchBodies.Add(sb);
                    break;
                case "break":
                    if (l == 0 && sw == 0) msgs.Report("GM1000", t, null, top.Name);
                    break;
                case "continue":
                    if (l == 0) msgs.Report("GM1001", t, null, top.Name);
                    break;
                case "function":
                    i = WalkFunction(items, i, fn);
                    break;
                case "enum":
                    if (!(At(items, i + 2) is BlockExpression eb) || !roles.TryGetValue(eb, out var ec) || ec.Type != ContextType.Enum) break;
                    Ref(Tok(items[i + 1]), top.Lookup(ec.Name));
                    bool expect = true;
                    foreach (Expression x in eb.Body)
                    {
                        if (expect && Ident(x) is Token mt) Ref(mt, ec.Meta.InstanceVariables.GetValueOrDefault(mt.Text));
                        else if (!Is(x, ",")) Walk(new List<Expression> { x }, fn, l, sw, Mode.Expression, null);
                        expect = Is(x, ",");
                    }
                    i += 2;
                    break;
            }
        }
    }

    private int WalkFunction(List<Expression> items, int i, ResourceContext fn)
    {
        if (!fnAt.TryGetValue(Tok(items[i]), out var f) || i + 1 >= items.Count) return i;
        int j = i + 1;
        if (items[j] is CallExpression c)
        {
            Ref(c.FunctionToken, fn.Lookup(c.FunctionToken.Text));
            foreach (Expression a in c.Arguments) Walk(Items(a), f, 0, 0, Mode.Expression, null);
        }
        else Walk(((BlockExpression)items[j]).Body, f, 0, 0, Mode.Expression, null);
        j++;
        if (Is(At(items, j), ":") && At(items, j + 1) is CallExpression pc)
        {
            Name(items, j + 1, pc.FunctionToken, fn, true);
            foreach (Expression a in pc.Arguments) Walk(Items(a), f, 0, 0, Mode.Expression, null);
            j += 2;
        }
        if (Is(At(items, j), "constructor")) j++;
        Walk(((BlockExpression)items[j]).Body, f, 0, 0, Mode.Statement, null);
        return j;
    }

    /// <summary>Resolves a name (after a '.', as a member of what precedes it) and checks calls (GM1021) and dereference chains (GM1065).</summary>
    private void Name(List<Expression> items, int i, Token tok, ResourceContext fn, bool call)
    {
        bool member = Is(At(items, i - 1), ".");
        GmlVariable v = null;
        Token start = tok;
        int depth = member ? 1 : 0;
        if (!member) v = fn.Lookup(tok.Text);
        else if (i >= 2 && chains.TryGetValue(items[i - 2], out var left))
        {
            v = left.Var?.Member(tok.Text);
            start = left.Start;
            depth = left.Depth + 1;
        }
        chains[items[i]] = (v, start, depth);
        Ref(tok, v);
        if (v == null ? !member : v.Kind is not (VariableKind.Local or VariableKind.Parameter or VariableKind.Static or VariableKind.Field or VariableKind.BuiltIn)) external.Add(tok.Text);
        if (call && !member && v == null && msgs.Report("GM1021", tok, null, top.Name, tok.Text) != null)
        {
            string name = tok.Text;
            Fix(tok, "20_create", $"Create script '{name}'", () =>
            {
                FeatherRuntime.Runtime?.HACK_CreateAsset("GMScript", name);
                FeatherRuntime.Runtime?.ParseProject(true);
            });
        }
        if (depth > (FeatherRuntime.Settings?.MaxDereferenceCount ?? int.MaxValue) && !Is(At(items, i + 1), "."))
            msgs.Report("GM1065", start, tok, top.Name);
    }

    private void Ref(Token t, GmlVariable v)
    {
        if (t != null && v != null) refs.Add((t, v));
    }

    /// <summary>GM2017: declared names that break their naming rule or stand on the blocklist.</summary>
    private void Naming()
    {
        INamingRuleDatabase db = FeatherRuntime.Settings?.NamingRule;
        if (db == null) return;
        foreach (GmlVariable v in declared)
        {
            NamingRule rule = v.Kind switch
            {
                VariableKind.Local => db.LocalVariable,
                VariableKind.Parameter => db.ParamVariable,
                VariableKind.Instance or VariableKind.Static => db.InstanceVariable,
                VariableKind.Function => v.Type.Context?.Meta.IsConstructor == true ? db.ConstructorFunction : db.Function,
                VariableKind.Enum => db.Enum,
                VariableKind.EnumMember => db.EnumMember,
                VariableKind.Macro => db.Macro,
                _ => null
            };
            if (rule == null || v.Kind == VariableKind.Instance && v.Context.Meta.InstanceVariables.GetValueOrDefault(v.Identifier) is GmlVariable owner && owner.Declaration != v.Declaration)
                continue;
            string name = v.Identifier, rec = Recommend(name, rule);
            bool blocked = db.IsNameBlocked(name);
            if (rec == name && !blocked) continue;
            if (rec == name) rec += "1";
            if (msgs.Report("GM2017", v.Declaration, null, top.Name, rec) != null)
                Fix(v.Declaration, "10_naming", $"Rename to '{rec}'", () => FeatherRuntime.Rewriter?.ApplyToAll(new RenameIdentifierRewriter(v, rec)));
        }
    }

    /// <summary>Offers a fix over the token's text.</summary>
    private void Fix(Token t, string group, string description, System.Action action) => fixes.Add(new QuickFixAction
    {
        Line = t.Line - 1, ColumnStart = t.Column - 1, ColumnEnd = t.Column - 1 + t.Text.Length, Group = group, Description = description, Action = action
    });

    /// <summary>The name in the rule's style with its prefix ("max_hp" in lower camel case gives "maxHp").</summary>
    internal static string Recommend(string name, NamingRule rule)
    {
        string prefix = rule.Prefix ?? "";
        string b = prefix.Length > 0 && name.StartsWith(prefix) ? name.Substring(prefix.Length) : name;
        if (rule.Style == NamingRule.NameStyle.Unchanged) return prefix + b;
        var words = new List<string>();
        var w = new StringBuilder();
        for (int i = 0; i < b.Length; i++)
        {
            char c = b[i];
            if (c == '_' || char.IsUpper(c) && i > 0 && char.IsLetterOrDigit(b[i - 1]) && !char.IsUpper(b[i - 1]))
            {
                if (w.Length > 0) words.Add(w.ToString().ToLowerInvariant());
                w.Clear();
                if (c == '_') continue;
            }
            w.Append(c);
        }
        if (w.Length > 0) words.Add(w.ToString().ToLowerInvariant());
        if (words.Count == 0) return name;
        static string Cap(string x) => char.ToUpperInvariant(x[0]) + x.Substring(1);
        return prefix + rule.Style switch
        {
            NamingRule.NameStyle.LowerCamelCase => words[0] + string.Concat(words.Skip(1).Select(Cap)),
            NamingRule.NameStyle.UpperCamelCase => string.Concat(words.Select(Cap)),
            _ => string.Join("_", words).ToUpperInvariant()
        };
    }

    #endregion

    #region Helpers

    private static Token Tok(Expression e) => (e as TokenExpression)?.Token;
    private static Expression At(List<Expression> l, int i) => i >= 0 && i < l.Count ? l[i] : null;
    private static bool Is(Expression e, string text) => Tok(e)?.Text == text;
    private static Token Ident(Expression e) => Tok(e) is Token t && t.Type == TokenType.Identifier ? t : null;
    private static bool IsKey(Token t) => t?.Type is TokenType.Identifier or TokenType.String;
    private static bool IsAssign(Expression e) => Tok(e) is Token t && t.Type == TokenType.Operator && AssignOps.Contains(t.Text);
    private static bool IsOp(Expression e) => Tok(e) is Token t && t.Type == TokenType.Operator && t.Text != ";" && t.Text != ":";
    private static List<Expression> Items(Expression a) => a is BlockExpression { StartToken: null } q ? q.Body : new List<Expression> { a };
    private static bool Brace(BlockExpression b) => b.StartToken?.Text == "{";

    private static bool StructPos(List<Expression> items, int i) =>
        IsAssign(At(items, i - 1)) || Tok(At(items, i - 1))?.Text is "," or "?" or "??" or "return";

    private static string NameBefore(List<Expression> items, int i) =>
        (IsAssign(At(items, i - 1)) || Is(At(items, i - 1), ":")) && IsKey(Tok(At(items, i - 2))) ? Tok(items[i - 2]).Value : null;

    /// <summary>The first token of the statement declaring the function at i (its comments hold the JSDoc).</summary>
    private static Token StatementStart(List<Expression> items, int i)
    {
        if (i >= 2 && (IsAssign(items[i - 1]) || Is(items[i - 1], ":"))) i -= 2;
        if (i >= 2 && Is(items[i - 1], ".")) i -= 2;
        if (i >= 1 && Tok(items[i - 1])?.Text is "var" or "static") i--;
        return Tokens(new[] { items[i] })[0];
    }

    private static List<List<Expression>> Split(List<Expression> l)
    {
        var r = new List<List<Expression>> { new() };
        foreach (Expression x in l)
            if (Is(x, ",")) r.Add(new());
            else r[^1].Add(x);
        return r;
    }

    private static List<Token> Tokens(IEnumerable<Expression> l)
    {
        var r = new List<Token>();
        Expression.Collect(l, r);
        return r;
    }

    #endregion
}
