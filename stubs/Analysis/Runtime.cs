// Analysis replacement: the gateway to the plug-in (FeatherRuntime and its interfaces), document handlers and lint messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalroMex.Feather.Config;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Rewriting;
using SolbeTec.Resources;

namespace DalroMex.Feather;

/// <summary>What the analysis asks of the plug-in that drives it.</summary>
public interface IFeatherRuntime
{
    IFeatherSettings Settings { get; }
    FeatherProject Project { get; }
    bool IsEnabled { get; }
    IFeatherRewriteEngine Rewriter { get; }
    void ParseProject(bool mandatory);
    void SetAnalysisProgress(float progress, string title);
    void HACK_CreateAsset(string assetType, string name);
    void HACK_MessageHighlighter_ResetCursorTracking(ResourceContext context);
}

public interface IFeatherSettings
{
    ILintDatabase LintRule { get; }
    INamingRuleDatabase NamingRule { get; }
    int MaxDereferenceCount { get; }
}

public interface IFeatherRewriteEngine
{
    void ApplyToAll(RewriteVisitor visitor, bool notifyUser = true);
}

public static class FeatherRuntime
{
    public static IFeatherRuntime Runtime { get; private set; }

    public static void Initialize(IFeatherRuntime runtime) { Runtime = runtime; }

    public static FeatherProject Project => Runtime?.Project;

    public static IFeatherRewriteEngine Rewriter => Runtime?.Rewriter;

    public static IFeatherSettings Settings => Runtime?.Settings;
}

/// <summary>Reads and writes the code of a resource (an open editor or its file), made by the plug-in's activators.</summary>
public abstract class DocumentHandler
{
    private static readonly List<Func<ResourceBase, DocumentHandler>> activators = new();

    protected DocumentHandler(ResourceBase resource) { Resource = resource; }

    public ResourceBase Resource { get; }

    public abstract string Path { get; }

    public abstract string GetContents();

    public abstract void SetContents(string value);

    public static void AddActivator(Func<ResourceBase, DocumentHandler> activator)
    {
        lock (activators) activators.Add(activator);
    }

    public static DocumentHandler ResolveFor(ResourceContext context) => context == null ? null : ResolveFor(context.Container);

    public static DocumentHandler ResolveFor(ResourceBase resource)
    {
        Func<ResourceBase, DocumentHandler>[] list;
        lock (activators) list = activators.ToArray();
        foreach (var a in list)
            if (a(resource) is DocumentHandler h) return h;
        return null;
    }
}

public enum LintType { None = 0, Error = 1, Warning = 2, Suggestion = 3, Ignore = 4, degug = Error, error = Warning, warn = Suggestion }

public enum ContextType { Script, Event, Room, Instance, Function, Constructor, Struct, Enum, Object, Global, DynamicParent }

public class LintMessage
{
    public LintType Type { get; set; }
    public string Code { get; set; }
    public string Content { get; set; }
    public string ResourceName { get; set; }
    public Token StartToken { get; set; }
    public Token EndToken { get; set; }
}

public class LintMessageCollection : IEnumerable<LintMessage>
{
    private List<LintMessage> list = new();

    public LintMessageCollection(FeatherProject project) { }

    public int Count => list.Count;

    public LintMessage this[int i] => list[i];

    public void Add(LintType type, Token token, string code, string message)
    {
        list.Add(new LintMessage { Type = type, Code = code, Content = message, StartToken = token, ResourceName = token?.Resource?.name ?? "" });
    }

    /// <summary>Adds a message of a lint code with its text and severity from the settings; drops it when ignored or outside the profile.</summary>
    internal LintMessage Report(string code, Token start, Token end, string resourceName, params object[] args)
    {
        ILintDatabase db = FeatherRuntime.Settings?.LintRule;
        if (db == null) return null;
        LintMessageMetadata meta = db.Get(code);
        LintType type = meta.Type;
        if (type == LintType.None || type == LintType.Ignore || db.IsMessageProhibitedInProfile(code, db.Profile)) return null;
        var m = new LintMessage { Type = type, Code = code, Content = string.Format(meta.Text, args), StartToken = start, EndToken = end, ResourceName = resourceName };
        list.Add(m);
        return m;
    }

    internal void Sort() => list = list.OrderBy(m => m.StartToken?.Line).ThenBy(m => m.StartToken?.Column).ToList();

    public IEnumerator<LintMessage> GetEnumerator() => list.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A fix offered at a 0-based line and column range (-1: the whole line); Description is a "/"-separated menu path.</summary>
public class QuickFixAction
{
    public int Line { get; set; }
    public int ColumnStart { get; set; }
    public int ColumnEnd { get; set; }
    public string Group { get; set; }
    public string Description { get; set; }
    public string IconPath { get; set; }
    public Action Action { get; set; }
}
