// Analysis replacement: the built-in language (read from the runtime's GmlSpec.json) and code completion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DalroMex.Feather.Rule.Compiler;
using SolbeTec.Resources;

namespace DalroMex.Feather.GML;

public interface IGMLHideableItem
{
    bool Deprecated { get; }
    string FeatureFlag { get; }
}

public abstract class GMLSpecItem : IGMLHideableItem
{
    public string Name { get; set; }
    public string Description { get; set; }
    public bool Deprecated { get; set; }
    public string FeatureFlag { get; set; } = "";
}

public class GMLSpecConstant : GMLSpecItem
{
    public GmlType Type { get; set; }
    public GmlType ToRuntimeType() => Type;
}

public class GMLSpecVariable : GMLSpecItem
{
    public GmlType Type { get; set; }
}

public class GMLSpecFunction : GMLSpecItem
{
    public GmlCompositeType ReturnType { get; set; }
    public List<GMLSpecFunctionParameter> Parameters { get; set; } = new();
}

public class GMLSpecFunctionParameter
{
    public string Name { get; set; }
    public GmlCompositeType Type { get; set; }
    public bool Optional { get; set; }
    public string Description { get; set; }
}

/// <summary>The runtime's built-in functions, constants and variables (names in UK spelling; "color" finds "colour").</summary>
public class LanguageSpec
{
    private readonly Dictionary<string, GMLSpecFunction> functions = new();
    private readonly Dictionary<string, GMLSpecConstant> constants = new();
    private readonly Dictionary<string, GMLSpecVariable> variables = new();

    public static LanguageSpec Spec { get; private set; } = new();

    public static event EventHandler OnSpecChanged;

    public bool IsValidSpec { get; private set; }

    public IEnumerable<GMLSpecFunction> Functions => functions.Values;
    public IEnumerable<GMLSpecConstant> Constants => constants.Values;
    public IEnumerable<GMLSpecVariable> Variables => variables.Values;

    /// <summary>Loads installFolder/GmlSpec.json as the current spec (invalid when missing) and raises OnSpecChanged.</summary>
    public static void SyncLanguageSpecWithRuntime(string installFolder, string version, List<string> platforms)
    {
        Spec = Load(Path.Combine(installFolder ?? "", "GmlSpec.json"));
        OnSpecChanged?.Invoke(null, EventArgs.Empty);
    }

    private static LanguageSpec Load(string file)
    {
        var spec = new LanguageSpec();
        if (!File.Exists(file)) return spec;
        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
        JsonElement root = doc.RootElement;
        foreach (JsonElement f in All(root, "functions"))
            Read(spec.functions, f, new GMLSpecFunction
            {
                ReturnType = GmlCompositeType.Parse(Str(f, "returns") ?? "Undefined"),
                Parameters = All(f, "parameters").Select(p => new GMLSpecFunctionParameter
                {
                    Name = Str(p, "name"), Type = GmlCompositeType.Parse(Str(p, "type") ?? "Any"), Optional = Flag(p, "optional"), Description = Str(p, "description")
                }).ToList()
            });
        foreach (JsonElement c in All(root, "constants"))
            Read(spec.constants, c, new GMLSpecConstant { Type = GmlType.Parse(Str(c, "type") ?? "Real") });
        foreach (JsonElement v in All(root, "variables"))
            Read(spec.variables, v, new GMLSpecVariable { Type = GmlType.Parse(Str(v, "type") ?? "Any") });
        spec.IsValidSpec = true;
        return spec;
    }

    private static void Read<T>(Dictionary<string, T> into, JsonElement e, T item) where T : GMLSpecItem
    {
        item.Name = Str(e, "name");
        item.Description = Str(e, "description");
        item.Deprecated = Flag(e, "deprecated");
        into[item.Name] = item;
    }

    private static string Str(JsonElement e, string p) => e.TryGetProperty(p, out var v) ? v.GetString() : null;
    private static bool Flag(JsonElement e, string p) => e.TryGetProperty(p, out var v) && v.GetBoolean();
    private static IEnumerable<JsonElement> All(JsonElement e, string p) => e.TryGetProperty(p, out var v) ? v.EnumerateArray().ToList() : new List<JsonElement>();

    private static bool Find<T>(Dictionary<string, T> d, string name, out T value) =>
        d.TryGetValue(name ?? "", out value) || name != null && d.TryGetValue(name.Replace("color", "colour"), out value);

    public bool TryGetFunction(string name, out GMLSpecFunction f) => Find(functions, name, out f);
    public bool TryGetConstant(string name, out GMLSpecConstant c) => Find(constants, name, out c);
    public bool TryGetVariable(string name, out GMLSpecVariable v) => Find(variables, name, out v);

    /// <summary>The type of the built-in function, constant or variable of that name, or null.</summary>
    internal GmlType TypeOf(string name) => TryGetFunction(name, out var f) ? new GmlType(eGmlType.Callable, f.Name)
        : TryGetConstant(name, out var c) ? c.ToRuntimeType() : TryGetVariable(name, out var v) ? v.Type : null;

    /// <summary>Built-in variables are visible in every context.</summary>
    public bool IsVariableVisibleIn(string name, ResourceContext context, ResourceContext self) => TryGetVariable(name, out _);

    /// <summary>"argument", "argument0", "argument1", ...</summary>
    public bool IsArgumentLiteral(string name) => name != null && name.StartsWith("argument") && name.Skip(8).All(char.IsDigit);
}

public enum GmlLocale { US, UK }

public enum FeatherCompletionItemKind { Method, Constructor, Enum, EnumItem, Field, Section, Constant, Event, Struct, Macro, Delete, Variable, Asset }

public class FeatherCompletionItem
{
    public string Name { get; set; }
    public FeatherCompletionItemKind Kind { get; set; }
    public GmlType Type { get; set; }
}

/// <summary>Completions at a position: the names visible there (or the fields after "path."), remembered choices first.</summary>
public class CodeCompletionDriver
{
    private readonly Dictionary<string, int> chosen = new();

    public CodeCompletionDriver(bool background) { }

    public GmlLocale CurrentLocale { get; set; } = GmlLocale.UK;

    /// <summary>The spec is read at each request, so there is nothing to refresh.</summary>
    public void RefreshLanguageSpecCache() { }

    /// <summary>line and column are 0-based; context is the line's text before the candidate.</summary>
    public IReadOnlyList<FeatherCompletionItem> RequestCodeCompletions(ResourceBase resource, string candidate, string context, int line, int column)
    {
        ResourceContext ctx = FeatherRuntime.Project?.Contexts[resource];
        if (ctx == null) return null;
        ResourceContext scope = ctx.ScopeAt(line, column);
        var items = new List<FeatherCompletionItem>();
        string before = (context ?? "").TrimEnd();
        if (before.EndsWith("."))
        {
            int s = before.Length - 1;
            while (s > 0 && (char.IsLetterOrDigit(before[s - 1]) || before[s - 1] == '_' || before[s - 1] == '.')) s--;
            GmlVariable owner = scope.ResolvePath(before.Substring(s, before.Length - 1 - s));
            items.AddRange((owner?.Type.Context?.Meta.InstanceVariables.Values ?? Enumerable.Empty<GmlVariable>()).Select(Item));
        }
        else
        {
            items.AddRange(scope.Visible.SelectMany(d => d.Values).Select(Item));
            items.AddRange(Builtins());
        }
        lock (chosen)
            return items.Where(x => x.Name.StartsWith(candidate ?? "", StringComparison.OrdinalIgnoreCase)).GroupBy(x => x.Name).Select(g => g.First())
                .OrderByDescending(x => chosen.GetValueOrDefault(Base(x.Name))).ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public void InformSelectedItem(ResourceBase resource, string name)
    {
        lock (chosen) chosen[Base(name)] = chosen.GetValueOrDefault(Base(name)) + 1;
    }

    private static string Base(string name) => name.Split('(')[0];

    private static FeatherCompletionItem Item(GmlVariable v)
    {
        ContextMetadata fn = v.Type.Type == eGmlType.Callable ? v.Type.Context?.Meta : null;
        FeatherCompletionItemKind kind = v.Kind switch
        {
            VariableKind.Enum => FeatherCompletionItemKind.Enum,
            VariableKind.EnumMember => FeatherCompletionItemKind.EnumItem,
            VariableKind.Macro => FeatherCompletionItemKind.Macro,
            VariableKind.Asset => FeatherCompletionItemKind.Asset,
            _ => fn == null ? FeatherCompletionItemKind.Field : fn.IsConstructor ? FeatherCompletionItemKind.Constructor : FeatherCompletionItemKind.Method
        };
        string name = fn == null ? v.Identifier : v.Identifier + "(" + string.Join(", ", fn.Parameters.Select(p => p.Name)) + ")";
        return new FeatherCompletionItem { Name = name, Kind = kind, Type = v.Type };
    }

    private IEnumerable<FeatherCompletionItem> Builtins()
    {
        LanguageSpec spec = LanguageSpec.Spec;
        string L(string n) => CurrentLocale == GmlLocale.US ? n.Replace("colour", "color") : n;
        return spec.Functions.Where(f => !f.Deprecated).Select(f => new FeatherCompletionItem
            {
                Name = L(f.Name) + "(" + string.Join(", ", f.Parameters.Select(p => p.Name)) + ")", Kind = FeatherCompletionItemKind.Method, Type = f.ReturnType.Types.FirstOrDefault()
            })
            .Concat(spec.Constants.Where(c => !c.Deprecated).Select(c => new FeatherCompletionItem { Name = L(c.Name), Kind = FeatherCompletionItemKind.Constant, Type = c.Type }))
            .Concat(spec.Variables.Where(v => !v.Deprecated).Select(v => new FeatherCompletionItem { Name = L(v.Name), Kind = FeatherCompletionItemKind.Variable, Type = v.Type }));
    }
}
