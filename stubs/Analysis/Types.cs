// Analysis replacement: variables and their types, and the reference search.
using System;
using System.Collections.Generic;
using System.Linq;
using DalroMex.Feather.GML.Lexer;

namespace DalroMex.Feather.Rule.Compiler;

public enum eGmlType { Any, Undefined, Real, String, Bool, Array, Struct, Callable, Asset, Resource = Asset, Id, Pointer }

public enum VariableKind { Local, Parameter, Instance, Static, Field, Global, Function, Macro, Enum, EnumMember, Asset, BuiltIn }

public class GmlType
{
    public GmlType(eGmlType type, string specifier = null, ResourceContext context = null)
    {
        Type = type;
        Specifier = specifier;
        Context = context;
    }

    /// <summary>The type of an instance (other, instance ids).</summary>
    public static GmlType Instance { get; } = new(eGmlType.Id, "Instance");

    public eGmlType Type { get; }

    /// <summary>A built-in function's name, an asset's kind, a constructor's name; null otherwise.</summary>
    public string Specifier { get; }

    /// <summary>The function, struct, enum or object context the type stands for.</summary>
    public ResourceContext Context { get; }

    /// <summary>A type name as written in JSDoc or the spec: "Real", "Id.Instance", "Asset.GMSprite", "Array&lt;Real&gt;", "Function".</summary>
    public static GmlType Parse(string name)
    {
        name = name.Trim();
        int cut = name.IndexOfAny(new[] { '.', '<' });
        string head = cut < 0 ? name : name.Substring(0, cut);
        string spec = cut >= 0 && name[cut] == '.' ? name.Substring(cut + 1) : null;
        head = head.ToLowerInvariant() switch { "function" or "method" => "Callable", "number" or "int" => "Real", "boolean" => "Bool", _ => head };
        return Enum.TryParse(head, true, out eGmlType t) ? new GmlType(t, spec) : new GmlType(eGmlType.Any);
    }

    public override string ToString()
    {
        string name = Specifier ?? (Type == eGmlType.Struct && !string.IsNullOrEmpty(Context?.Name) ? Context.Name : null);
        return name == null ? Type.ToString() : Type + "." + name;
    }
}

public class GmlCompositeType
{
    private readonly List<GmlType> types;

    public GmlCompositeType(IEnumerable<GmlType> types) { this.types = types.ToList(); }

    public static GmlCompositeType Of(eGmlType type) => new GmlCompositeType(new[] { new GmlType(type) });

    /// <summary>"Real|String" style type lists.</summary>
    public static GmlCompositeType Parse(string names) => new GmlCompositeType(names.Split('|', ',').Select(GmlType.Parse));

    public int Count => types.Count;

    public IEnumerable<GmlType> Types => types;

    public bool IsOnly(eGmlType type) => types.Count > 0 && types.All(t => t.Type == type);
}

/// <summary>A declared name. Two variables are equal when they have the same name in the same scope (kept across re-parses).</summary>
public class GmlVariable
{
    private readonly object key;

    internal GmlVariable(string identifier, GmlType type, ResourceContext context, VariableKind kind, Token declaration, object key = null)
    {
        Identifier = identifier;
        Type = type ?? new GmlType(eGmlType.Any);
        Context = context;
        Kind = kind;
        Declaration = declaration;
        this.key = key ?? context?.Key;
    }

    public string Identifier { get; }
    public GmlType Type { get; internal set; }
    /// <summary>The owning context: the function of a local, the object of an instance variable, the enum of a member, global for project names.</summary>
    public ResourceContext Context { get; }
    public VariableKind Kind { get; }
    /// <summary>The token that declared it (null for assets and built-ins).</summary>
    public Token Declaration { get; }

    /// <summary>A field of the struct, enum, object or global scope this variable holds (null if none).</summary>
    public GmlVariable Member(string name) => Type.Context?.Meta.InstanceVariables.GetValueOrDefault(name);

    public override bool Equals(object obj) => obj is GmlVariable v && v.Identifier == Identifier && Equals(v.key, key);

    public override int GetHashCode() => HashCode.Combine(Identifier, key);

    public override string ToString() => Identifier;
}

public static class FindAllReferences
{
    /// <summary>Every token of the project that names the variable, in context, line and column order.</summary>
    public static IReadOnlyList<Token> SearchForVariable(GmlVariable variable)
    {
        var result = new List<Token>();
        FeatherProject project = variable?.Context?.Project ?? FeatherRuntime.Project;
        if (project == null) return result;
        foreach (ResourceContext c in project.Contexts)
            result.AddRange(c.References.Where(r => r.Var.Equals(variable)).Select(r => r.Token).OrderBy(t => t.Line).ThenBy(t => t.Column));
        return result;
    }
}
