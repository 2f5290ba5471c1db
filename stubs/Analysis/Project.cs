// Analysis replacement: the analysed project, its code contexts (scripts, events, room code, functions, structs, enums) and their metadata.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Visitors;
using DalroMex.Feather.Rule.Compiler;
using SolbeTec.Resources;

namespace DalroMex.Feather;

public class FeatherProject
{
    internal readonly object parseLock = new object();
    private Dictionary<ResourceBase, ResourceContext> objects = new();
    private volatile bool closed;

    internal FeatherProject()
    {
        Contexts = new ResourceContextCollection(this);
        Dependencies = new ContextDependencies(this);
        Global = new ResourceContext(this, ContextType.Global, "global", null, null, "global");
    }

    public ResourceContextCollection Contexts { get; }

    public ContextDependencies Dependencies { get; }

    /// <summary>The global scope: its instance variables are the global variables (global.x, globalvar).</summary>
    public ResourceContext Global { get; }

    public IReadOnlyDictionary<string, GmlMacro> Macros { get; private set; } = new Dictionary<string, GmlMacro>();

    public IReadOnlyDictionary<string, GMExtensionFunctionContext> ExtensionFunctions { get; } = new Dictionary<string, GMExtensionFunctionContext>();

    /// <summary>Names visible everywhere: functions of scripts, macros, enums, globalvars and the project's assets.</summary>
    public IReadOnlyDictionary<string, GmlVariable> Symbols { get; private set; } = new Dictionary<string, GmlVariable>();

    public event Action<ResourceContext> OnContextParsed;

    public event Action<FeatherProject> OnParseAllComplete;

    /// <summary>The analysis of the open project (null when none is open or the plug-in's analysis is off), fully parsed.</summary>
    public static Task<FeatherProject> FromCurrentProject()
    {
        if (ProjectInfo.Current == null)
            return Task.FromResult<FeatherProject>(null);
        var project = new FeatherProject();
        project.Parse(true);
        return Task.FromResult(project);
    }

    /// <summary>The context shared by an object's events (its instance variables).</summary>
    public ResourceContext GetObjectContext(ResourceBase gmObject) => gmObject != null && objects.TryGetValue(gmObject, out var c) ? c : null;

    public void Parse(bool mandatory)
    {
        lock (parseLock)
        {
            if (closed) return;
            Rediscover();
            List<ResourceContext> list = Contexts.ToList();
            bool changed = false;
            for (int i = 0; i < list.Count && !closed; i++)
            {
                FeatherRuntime.Runtime?.SetAnalysisProgress(i / (2f * list.Count), null);
                changed |= list[i].Build(mandatory);
            }
            if (changed)
                foreach (ResourceContext c in list.Where(c => !c.Pending)) c.Build(true);
            Merge();
            for (int i = 0; i < list.Count && !closed && changed; i++)
            {
                FeatherRuntime.Runtime?.SetAnalysisProgress(0.5f + i / (2f * list.Count), null);
                list[i].Resolve();
                Parsed(list[i]);
            }
            FeatherRuntime.Runtime?.SetAnalysisProgress(1, null);
            if (!closed) OnParseAllComplete?.Invoke(this);
        }
    }

    public void Close()
    {
        closed = true;
        OnContextParsed = null;
        OnParseAllComplete = null;
    }

    internal bool Closed => closed;

    internal void Parsed(ResourceContext context)
    {
        if (closed) return;
        FeatherRuntime.Runtime?.HACK_MessageHighlighter_ResetCursorTracking(context);
        OnContextParsed?.Invoke(context);
    }

    /// <summary>Finds the project's code owners: scripts, object events, timeline moments, room and instance creation code.</summary>
    internal void Rediscover()
    {
        ProjectInfo info = ProjectInfo.Current;
        if (info == null) return;
        List<ResourceBase> resources;
        lock (info.Resources) resources = info.Resources.ToList();
        lock (this)
        {
            var list = new List<ResourceContext>();
            var map = new Dictionary<ResourceBase, ResourceContext>();
            var objs = new Dictionary<ResourceBase, ResourceContext>();
            void Add(ResourceBase r, ContextType type, string name, ResourceContext self = null)
            {
                var c = Contexts[r] ?? new ResourceContext(this, type, name, r, null, r) { OwnsScript = true, self = self };
                list.Add(c);
                map[r] = c;
            }
            foreach (ResourceBase r in resources)
            {
                switch (r)
                {
                    case GMScript:
                        Add(r, ContextType.Script, r.name);
                        break;
                    case GMObject o:
                        var oc = GetObjectContext(o) ?? new ResourceContext(this, ContextType.Object, o.name, o, null, o);
                        objs[o] = oc;
                        oc.self = oc;
                        foreach (GMEvent e in o.events)
                            Add(e, ContextType.Event, o.name + "." + EventToString.GetEventName_Simple(e.eventType, e.eventNum, e.collisionObjectId?.name), oc);
                        break;
                    case GMTimeline t:
                        foreach (GMMoment m in t.moments)
                            Add(m.evnt, ContextType.Event, t.name + ".moment_" + m.evnt.eventNum);
                        break;
                    case GMRoom room:
                        if (Contexts[room] != null || DocumentHandler.ResolveFor(room)?.Path != null)
                            Add(room, ContextType.Room, room.name);
                        foreach (GMRInstance inst in room.instances.Where(x => x.hasCreationCode))
                            Add(inst, ContextType.Instance, inst.name);
                        break;
                }
            }
            objects = objs;
            Contexts.Set(list, map);
        }
    }

    /// <summary>Gathers the project-wide declarations of all contexts (globals, symbols, macros, object variables).</summary>
    internal void Merge()
    {
        lock (this)
        {
            var symbols = new Dictionary<string, GmlVariable>();
            var fromCode = new HashSet<string>();
            var globals = new Dictionary<string, GmlVariable>();
            var macros = new Dictionary<string, GmlMacro>();
            var objVars = objects.Values.ToDictionary(o => o, o => new Dictionary<string, GmlVariable>());
            ProjectInfo info = ProjectInfo.Current;
            if (info != null)
                lock (info.Resources)
                    foreach (ResourceBase r in info.Resources)
                        symbols[r.name] = new GmlVariable(r.name, new GmlType(eGmlType.Asset, r.GetType().Name, GetObjectContext(r)), Global, VariableKind.Asset, null);
            foreach (ResourceContext c in Contexts)
            {
                foreach (var kv in c.ProjectDecls)
                    if (fromCode.Add(kv.Key)) symbols[kv.Key] = kv.Value;
                foreach (var kv in c.GlobalDecls) globals.TryAdd(kv.Key, kv.Value);
                foreach (GmlMacro m in c.MacroDecls) macros.TryAdd(m.Name, m);
                if (c.Self != c && objVars.TryGetValue(c.Self, out var vars))
                    foreach (var kv in c.SelfDecls) vars.TryAdd(kv.Key, kv.Value);
            }
            foreach (var kv in objVars) kv.Key.Meta = new ContextMetadata(kv.Key) { InstanceVariables = kv.Value };
            Global.Meta = new ContextMetadata(Global) { InstanceVariables = globals };
            Macros = macros;
            Symbols = symbols;
        }
    }
}

public class ResourceContextCollection : IEnumerable<ResourceContext>
{
    private readonly FeatherProject project;
    private volatile List<ResourceContext> list = new();
    private volatile Dictionary<ResourceBase, ResourceContext> map = new();

    internal ResourceContextCollection(FeatherProject project) { this.project = project; }

    public int Count => list.Count;

    public ResourceContext this[int i] => list[i];

    /// <summary>The context of a code resource (a script, an event, a room or an instance), or null.</summary>
    public ResourceContext this[ResourceBase r] => r != null && map.TryGetValue(r, out var c) ? c : null;

    /// <summary>Looks for code resources added to or removed from the project.</summary>
    public void Rediscover(List<ResourceContext> contexts) => project.Rediscover();

    internal void Set(List<ResourceContext> l, Dictionary<ResourceBase, ResourceContext> m)
    {
        map = m;
        list = l;
    }

    public IEnumerator<ResourceContext> GetEnumerator() => ((IEnumerable<ResourceContext>)list).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Which contexts use the declarations of which: a context's parse order is itself, then its users.</summary>
public class ContextDependencies
{
    private readonly FeatherProject project;

    internal ContextDependencies(FeatherProject project) { this.project = project; }

    public void AddRange(List<ResourceContext> contexts) { }

    public IReadOnlyList<ResourceContext> ResolveDependencyOrderFor(ResourceContext context)
    {
        ResourceContext top = context.Top ?? context;
        var names = new HashSet<string>(top.SelfDecls.Keys.Concat(top.GlobalDecls.Keys).Concat(top.ProjectDecls.Keys));
        try
        {
            string text = DocumentHandler.ResolveFor(top.Container)?.GetContents();
            foreach (Token t in new Tokenizer(text, top.Container, null, project))
                if (t.Type == TokenType.Identifier) names.Add(t.Value);
        }
        catch (FatalParserException) { }
        var order = new List<ResourceContext> { top };
        order.AddRange(project.Contexts.Where(c => c != top && c.ExternalNames.Overlaps(names)));
        return order;
    }
}

public class ResourceContext
{
    private static readonly HashSet<string> None = new();
    internal ResourceContext self;
    internal object Key;
    internal Token Start, End;
    private string lastText;
    private Analyzer pending;

    internal ResourceContext(FeatherProject project, ContextType type, string name, ResourceBase container, ResourceContext parent, object key)
    {
        Project = project;
        Type = type;
        Name = name;
        Container = container;
        ParentContext = parent;
        Key = key;
        Meta = new ContextMetadata(this);
        Messages = new LintMessageCollection(project);
    }

    public string Name { get; }
    public ContextType Type { get; }
    public FeatherProject Project { get; }
    /// <summary>The resource whose code this is (for a function, its script's).</summary>
    public ResourceBase Container { get; }
    public ResourceContext ParentContext { get; }
    public ResourceContext CallingContext => ParentContext;
    public bool OwnsScript { get; internal set; }
    public ContextMetadata Meta { get; internal set; }
    public LintMessageCollection Messages { get; internal set; }
    public IReadOnlyList<QuickFixAction> QuickFixes { get; internal set; } = new List<QuickFixAction>();

    /// <summary>The context whose instance variables "self" names here (an object's for its events).</summary>
    public ResourceContext Self => self ?? ParentContext?.Self ?? this;

    /// <summary>The script-owning context this one belongs to.</summary>
    public ResourceContext Top => OwnsScript ? this : ParentContext?.Top;

    internal Expression Tree { get; set; }
    internal IReadOnlyList<(Token Token, GmlVariable Var)> References { get; set; } = new List<(Token, GmlVariable)>();
    internal IReadOnlyDictionary<string, GmlVariable> SelfDecls { get; set; } = new Dictionary<string, GmlVariable>();
    internal IReadOnlyDictionary<string, GmlVariable> GlobalDecls { get; set; } = new Dictionary<string, GmlVariable>();
    internal IReadOnlyDictionary<string, GmlVariable> ProjectDecls { get; set; } = new Dictionary<string, GmlVariable>();
    internal IReadOnlyList<GmlMacro> MacroDecls { get; set; } = new List<GmlMacro>();
    internal HashSet<string> ExternalNames { get; set; } = None;

    /// <summary>Re-reads this context's code and analyses it again (a function's parse is its script's).</summary>
    public void Parse(bool mandatory)
    {
        if (!OwnsScript)
        {
            Top?.Parse(mandatory);
            return;
        }
        lock (Project.parseLock)
        {
            if (Project.Closed || !Build(mandatory)) return;
            Project.Merge();
            Resolve();
            Project.Parsed(this);
        }
    }

    internal bool Build(bool mandatory)
    {
        string text = DocumentHandler.ResolveFor(Container)?.GetContents() ?? "";
        if (!mandatory && text == lastText) return false;
        lastText = text;
        pending = new Analyzer(this);
        pending.Build(text);
        return true;
    }

    internal bool Pending => pending != null;

    internal void Resolve()
    {
        pending?.Resolve();
        pending = null;
    }

    /// <summary>Analyses a tree of this context's code without keeping the results; gives what each identifier names.</summary>
    internal IReadOnlyList<(Token Token, GmlVariable Var)> AnalyzeCopy(ScriptExpression tree)
    {
        var copy = new ResourceContext(Project, Type, Name, Container, null, Key) { OwnsScript = true, self = self };
        var a = new Analyzer(copy);
        a.Build(tree, null);
        a.Resolve();
        return copy.References;
    }

    public int Visit(ContextualVisitor visitor) => Tree?.Accept(visitor) ?? 0;

    /// <summary>The innermost function context at a 0-based line and column (this one when none).</summary>
    public ResourceContext ScopeAt(int line, int column)
    {
        foreach (ResourceContext f in Meta.Functions)
            if (f.Contains(line + 1, column + 1)) return f.ScopeAt(line, column);
        return this;
    }

    private bool Contains(int l, int c) => Start != null && End != null && (l > Start.Line || l == Start.Line && c >= Start.Column) && (l < End.Line || l == End.Line && c <= End.Column);

    /// <summary>The names visible here, innermost scope first (built-ins aside).</summary>
    internal IReadOnlyDictionary<string, GmlVariable>[] Visible => new IReadOnlyDictionary<string, GmlVariable>[] { Meta.Locals, Meta.InstanceVariables, Self.Meta.InstanceVariables, Project.Symbols };

    /// <summary>What a name means here: "self", "global", "other", a visible name or a built-in (null if none).</summary>
    public GmlVariable Lookup(string name)
    {
        switch (name)
        {
            case "self": return new GmlVariable(name, new GmlType(eGmlType.Struct, null, Self), this, VariableKind.BuiltIn, null, "self");
            case "global": return new GmlVariable(name, new GmlType(eGmlType.Struct, null, Project.Global), Project.Global, VariableKind.BuiltIn, null, "builtin");
            case "other": return new GmlVariable(name, GmlType.Instance, this, VariableKind.BuiltIn, null, "builtin");
        }
        foreach (var d in Visible)
            if (d.TryGetValue(name, out var v)) return v;
        return LanguageSpec.Spec.TypeOf(name) is GmlType t ? new GmlVariable(name, t, Project.Global, VariableKind.BuiltIn, null, "builtin") : null;
    }

    /// <summary>Resolves a dotted path ("a", "obj.x", "global.y", "E.member", "self.z") from here.</summary>
    public GmlVariable ResolvePath(string path)
    {
        string[] parts = (path ?? "").Split('.');
        GmlVariable v = Lookup(parts[0]);
        for (int i = 1; i < parts.Length && v != null; i++) v = v.Member(parts[i]);
        return v;
    }
}

public class ContextMetadata
{
    internal readonly List<ResourceContext> functions = new();
    internal readonly List<NamedParameter> parameters = new();

    internal ContextMetadata(ResourceContext owner) { Intellisense = new ContextIntellisense(owner); }

    /// <summary>The function contexts declared directly in this one.</summary>
    public IReadOnlyList<ResourceContext> Functions => functions;
    public IReadOnlyList<NamedParameter> Parameters => parameters;
    public bool IsConstructor { get; internal set; }
    public GmlCompositeType ReturnType { get; internal set; } = GmlCompositeType.Of(eGmlType.Any);
    public JsDoc Documentation { get; internal set; }
    /// <summary>Instance variables (of an object, a constructor, a struct, the global scope), statics or enum members.</summary>
    public Dictionary<string, GmlVariable> InstanceVariables { get; internal set; } = new();
    /// <summary>Parameters and var locals.</summary>
    public Dictionary<string, GmlVariable> Locals { get; } = new();
    public ContextIntellisense Intellisense { get; }

    public class NamedParameter
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public GmlCompositeType Type { get; set; }
        public bool IsOptional { get; set; }
        public string Default { get; set; }
    }
}

public class ContextIntellisense
{
    private readonly ResourceContext owner;

    internal ContextIntellisense(ResourceContext owner) { this.owner = owner; }

    public ContextScope GetScopeAtCursorPos(int line, int column) => new ContextScope { Local = owner.ScopeAt(line, column) };
}

public class ContextScope
{
    public ResourceContext Local { get; set; }
}

public class JsDoc
{
    internal readonly List<JsDocType> parameters = new();

    public string Description { get; internal set; }
    public bool Deprecated { get; internal set; }
    public JsDocType ReturnType { get; internal set; } = new JsDocType { Type = GmlCompositeType.Of(eGmlType.Any) };
    public IReadOnlyList<JsDocType> Parameters => parameters;

    /// <summary>Reads "///" or "/** */" lines: text, @description, @param {Type} [name=default] text, @returns {Type}, @deprecated.</summary>
    internal static JsDoc Parse(string comments)
    {
        var doc = new JsDoc();
        bool block = false;
        foreach (string raw in (comments ?? "").Split('\n'))
        {
            string l = raw.Trim();
            bool starts = l.StartsWith("/**");
            if (l.StartsWith("///")) l = l.Substring(3);
            else if (starts || block) l = l.Replace("*/", "").TrimStart('/', '*');
            else continue;
            block = (starts || block) && !raw.Contains("*/");
            l = l.Trim();
            if (l.Length == 0) continue;
            if (l[0] != '@')
            {
                doc.Description = doc.Description == null ? l : doc.Description + " " + l;
                continue;
            }
            int sp = l.IndexOf(' ');
            string tag = sp < 0 ? l : l.Substring(0, sp), rest = sp < 0 ? "" : l.Substring(sp + 1).Trim();
            GmlCompositeType type = GmlCompositeType.Of(eGmlType.Any);
            if (rest.StartsWith("{") && rest.IndexOf('}') > 0)
            {
                type = GmlCompositeType.Parse(rest.Substring(1, rest.IndexOf('}') - 1));
                rest = rest.Substring(rest.IndexOf('}') + 1).Trim();
            }
            switch (tag)
            {
                case "@description":
                case "@desc":
                    doc.Description = rest;
                    break;
                case "@deprecated":
                    doc.Deprecated = true;
                    break;
                case "@return":
                case "@returns":
                    doc.ReturnType = new JsDocType { Type = type, Description = rest };
                    break;
                case "@param":
                case "@arg":
                case "@argument":
                    sp = rest.IndexOf(' ');
                    string name = sp < 0 ? rest : rest.Substring(0, sp), desc = sp < 0 ? "" : rest.Substring(sp + 1).Trim();
                    var p = new JsDocType { Type = type, Description = desc, IsOptional = name.StartsWith("[") };
                    name = name.Trim('[', ']');
                    int eq = name.IndexOf('=');
                    p.Name = eq < 0 ? name : name.Substring(0, eq);
                    p.Default = eq < 0 ? null : name.Substring(eq + 1);
                    doc.parameters.Add(p);
                    break;
            }
        }
        return doc;
    }
}

public class JsDocType
{
    public string Name { get; set; }
    public GmlCompositeType Type { get; set; }
    public bool IsOptional { get; set; }
    public string Default { get; set; }
    public string Description { get; set; }
}

public class GmlMacro
{
    public string Name { get; internal set; }
    public IReadOnlyList<Token> BodyTokens { get; internal set; }
}

/// <summary>A function of an extension (the stand-in project has none).</summary>
public class GMExtensionFunctionContext
{
    public JsDoc Documentation { get; set; }
    public IReadOnlyList<GmlCompositeType> Parameters { get; set; } = new List<GmlCompositeType>();
    public GmlCompositeType ReturnType { get; set; } = GmlCompositeType.Of(eGmlType.Any);
    public ExtensionFunction Function { get; set; }

    public class ExtensionFunction
    {
        public string name;
        public string help;
    }
}
