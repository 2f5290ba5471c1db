// Analysis replacement: the settings the analysis reads (lint severities and profile, naming rules).
using System.Reflection;
using SolbeTec.Core.Utils.Preferences;

namespace DalroMex.Feather.Config;

public enum LintProfile { minimum, strong, exhaustive }

public interface ILintDatabase
{
    LintProfile Profile { get; }
    LintMessageMetadata Get(string code);
    bool IsMessageProhibitedInProfile(string code, LintProfile profile);
}

public interface INamingRuleDatabase
{
    bool IsNameBlocked(string name);
    NamingRule InstanceVariable { get; }
    NamingRule LocalVariable { get; }
    NamingRule ParamVariable { get; }
    NamingRule Enum { get; }
    NamingRule EnumMember { get; }
    NamingRule Macro { get; }
    NamingRule Function { get; }
    NamingRule ConstructorFunction { get; }
}

public class NamingRule
{
    public enum NameStyle { LowerCamelCase, UpperCamelCase, UpperSnakeCase, Unchanged }

    public NameStyle Style { get; set; }

    public string Prefix { get; set; } = "";
}

/// <summary>A lint code's entry: its severity is the database's property of that code.</summary>
public class LintMessageMetadata
{
    private readonly PropertyInfo info;
    private readonly ILintDatabase db;

    public LintMessageMetadata(string code, PropertyInfo info, ILintDatabase db)
    {
        Code = code;
        this.info = info;
        this.db = db;
        string label = info.GetCustomAttribute<Prefs>()?.label ?? code;
        int dash = label.IndexOf(" - ");
        Text = dash < 0 ? label : label.Substring(dash + 3);
    }

    public string Code { get; }

    /// <summary>The message text (a format string for the message's arguments).</summary>
    public string Text { get; }

    public LintType Type
    {
        get => (LintType)info.GetValue(db);
        set => info.SetValue(db, value);
    }
}
