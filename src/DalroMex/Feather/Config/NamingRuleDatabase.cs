/*
 * Holds the naming-style settings and an identifier blocklist, each exposed as a property tagged
 * with a Prefs attribute carrying a key, a label and a preference type. The constructor gives
 * every naming rule a default style, and most resource kinds also a prefix. It then assigns an
 * empty blocklist through the property, so the lookup set exists before any query. Setting
 * Blocklist stores the raw text and rebuilds a hash set from its whitespace-separated words, and
 * IsNameBlocked answers from that set alone.
 */
using System.Collections.Generic;
using SolbeTec.Core.Utils.Preferences;

namespace DalroMex.Feather.Config;

public class NamingRuleDatabase : INamingRuleDatabase
{
    /// <summary>
    /// Keeps the text exactly as assigned so the getter returns it unchanged; lookups use only the
    /// derived set below.
    /// </summary>
    private string _blocklist;
    /// <summary>
    /// Built from _blocklist and replaced as a whole on every Blocklist assignment; it stays null
    /// until the first assignment, which the constructor makes.
    /// </summary>
    private HashSet<string> _blocklistLookup = null;

    [Prefs("GM2017HelpLabel", 0, "GM2017 Help Label", "Feather_GM2017Help", ePrefType.CheckBox)]
    public bool GM2017HelpLabel { get; set; }

    [Prefs("NameBlocklist", 1, "Identifier Blocklist", "Feather_NameBlocklist", "intellisense", ePrefType.BigTextInCategory)]
    public string Blocklist
    {
        get => _blocklist;
        // A null value throws inside Split after _blocklist has already been overwritten, which
        // leaves the previous lookup set in place.
        set
        {
            _blocklist = value;
            
            // Split() with no arguments breaks on any whitespace, so "foo bar\nbaz" gives foo, bar
            // and baz. Duplicate words collapse into one set entry, and adjacent separators
            // produce empty entries that also land in the set.
            var list = value.Split();
            _blocklistLookup = new HashSet<string>(list);
        }
    }

    /// <summary>
    /// Each rule is a plain settable reference whose default comes from the constructor; assigning
    /// a new one replaces the whole rule object.
    /// </summary>
    [Prefs("InstanceVariableNameRule", 2, "Instance Variable Naming Rule", "Feather_InstanceVariable", "intellisense", ePrefType.NamingRule)]
    public NamingRule InstanceVariable { get; set; }
    [Prefs("LocalVariableNameRule", 2, "Local Variable Naming Rule", "Feather_LocalVariable", "intellisense", ePrefType.NamingRule)]
    public NamingRule LocalVariable { get; set; }
    [Prefs("ParamVariableNameRule", 2, "Function Parameter Naming Rule", "Feather_ParamVariable", "intellisense", ePrefType.NamingRule)]
    public NamingRule ParamVariable { get; set; }
    [Prefs("EnumNameRule", 2, "Enum Naming Rule", "Feather_Enum", "intellisense", ePrefType.NamingRule)]
    public NamingRule Enum { get; set; }
    [Prefs("EnumMemberNameRule", 2, "Enum Member Naming Rule", "Feather_EnumMember", "intellisense", ePrefType.NamingRule)]
    public NamingRule EnumMember { get; set; }
    [Prefs("MacroNameRule", 2, "Macro Naming Rule", "Feather_Macro", "intellisense", ePrefType.NamingRule)]
    public NamingRule Macro { get; set; }
    [Prefs("FunctionNameRule", 2, "Function Naming Rule", "Feather_Function", "intellisense", ePrefType.NamingRule)]
    public NamingRule Function { get; set; }
    [Prefs("ConstructorFunctionNameRule", 2, "Constructor Function Naming Rule", "Feather_ConstructorFunction", "intellisense", ePrefType.NamingRule)]
    public NamingRule ConstructorFunction { get; set; }
    [Prefs("AnimationCurveNameRule", 2, "Animation Curve Naming Rule", "Feather_AnimationCurve", "intellisense", ePrefType.NamingRule)]
    public NamingRule AnimationCurve { get; set; }
    [Prefs("SpriteNameRule", 2, "Sprite Naming Rule", "Feather_Sprite", "intellisense", ePrefType.NamingRule)]
    public NamingRule Sprite { get; set; }
    [Prefs("TileSetNameRule", 2, "TileSet Naming Rule", "Feather_TileSet", "intellisense", ePrefType.NamingRule)]
    public NamingRule TileSet { get; set; }
    [Prefs("SoundNameRule", 2, "Sound Naming Rule", "Feather_Sound", "intellisense", ePrefType.NamingRule)]
    public NamingRule Sound { get; set; }
    [Prefs("PathNameRule", 2, "Path Naming Rule", "Feather_Path", "intellisense", ePrefType.NamingRule)]
    public NamingRule Path { get; set; }
    [Prefs("ScriptNameRule", 2, "Script Naming Rule", "Feather_Script", "intellisense", ePrefType.NamingRule)]
    public NamingRule Script { get; set; }
    [Prefs("ShaderNameRule", 2, "Shader Naming Rule", "Feather_Shader", "intellisense", ePrefType.NamingRule)]
    public NamingRule Shader { get; set; }
    [Prefs("FontNameRule", 2, "Font Naming Rule", "Feather_Font", "intellisense", ePrefType.NamingRule)]
    public NamingRule Font { get; set; }
    [Prefs("TimelineNameRule", 2, "Timeline Naming Rule", "Feather_Timeline", "intellisense", ePrefType.NamingRule)]
    public NamingRule Timeline { get; set; }
    [Prefs("ObjectNameRule", 2, "Object Naming Rule", "Feather_Object", "intellisense", ePrefType.NamingRule)]
    public NamingRule Object { get; set; }
    [Prefs("RoomNameRule", 2, "Room Naming Rule", "Feather_Room", "intellisense", ePrefType.NamingRule)]
    public NamingRule Room { get; set; }
    [Prefs("SequenceNameRule", 2, "Sequence Naming Rule", "Feather_Sequence", "intellisense", ePrefType.NamingRule)]
    public NamingRule Sequence { get; set; }
    [Prefs("OtherResourceNameRule", 2, "Other Resource Naming Rule", "Feather_OtherResource", "intellisense", ePrefType.NamingRule)]
    public NamingRule OtherResource { get; set; }

    public NamingRuleDatabase()
    {
        // Variables, functions and most resources default to lower camel case. Locals and
        // parameters take a "_" prefix, and each resource kind takes its own short prefix, such as
        // "spr_" for sprites.
        InstanceVariable = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase };
        LocalVariable = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "_" };
        ParamVariable = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "_" };
        Enum = new NamingRule { Style = NamingRule.NameStyle.UpperSnakeCase };
        EnumMember = new NamingRule { Style = NamingRule.NameStyle.UpperSnakeCase };
        Macro = new NamingRule { Style = NamingRule.NameStyle.UpperSnakeCase };
        Function = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase };
        // Constructor functions, and scripts below, default to upper camel case with no prefix.
        ConstructorFunction = new NamingRule { Style = NamingRule.NameStyle.UpperCamelCase };
        AnimationCurve = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "ac_" };
        Sprite = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "spr_" };
        TileSet = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "ts_" };
        Sound = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "snd_" };
        Path = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "pth_" };
        Script = new NamingRule { Style = NamingRule.NameStyle.UpperCamelCase };
        Shader = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "sh_" };
        Font = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "fnt_" };
        Timeline = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "tl_" };
        Object = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "obj_" };
        Room = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "rm_" };
        Sequence = new NamingRule { Style = NamingRule.NameStyle.LowerCamelCase, Prefix = "seq_" };
        // This is the only default that uses the Unchanged style.
        OtherResource = new NamingRule { Style = NamingRule.NameStyle.Unchanged };

        // Assigned through the property rather than the field so the setter builds
        // _blocklistLookup; without it, IsNameBlocked would dereference a null set.
        Blocklist = "";
    }

    /// <summary>
    /// Matches whole entries only, using the default case-sensitive ordinal comparison of
    /// HashSet&lt;string&gt;, so an entry "foo" does not block "Foo".
    /// </summary>
    public bool IsNameBlocked(string name)
    {
        return _blocklistLookup.Contains(name);
    }
}
