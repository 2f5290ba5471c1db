/*
 * Holds the settings for each lint code: one LintType property per code, each tagged with a Prefs
 * attribute, plus a Profile property and a fixed table that maps codes to the LintProfile level
 * they belong to. The constructor reflects over the class's own public properties. It turns every
 * Prefs-tagged one except Profile into a LintMessageMetadata keyed by its code, and only then
 * assigns the default Profile and per-code LintType values. Get looks metadata up in that
 * per-instance cache, while IsMessageProhibitedInProfile reads only the static table. The two
 * lookups therefore answer independently of each other and of the current property values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeTec.Components.Preferences;
using SolbeTec.Core.Utils.Preferences;

namespace DalroMex.Feather.Config;

/// <summary>
/// Implements ILintDatabase. A code takes part in both lookups only if it has a Prefs-tagged
/// property here, which serves Get, and an entry in MessageProfile, which serves
/// IsMessageProhibitedInProfile. Its default value is set separately in the constructor, so a new
/// code has to be added in all three places.
/// </summary>
public class LintDatabase : ILintDatabase
{

    /// <summary>
    /// Static table from a code string to the LintProfile level that code belongs to, shared by all
    /// instances; the shown code only reads it. Keys are exact, case-sensitive strings such as
    /// "GM1009", because the dictionary uses the default string comparer. Codes missing from it,
    /// such as GM1018 or GM1047, which also have no property here, make
    /// IsMessageProhibitedInProfile return false. A duplicate key in this initializer would make
    /// type initialisation fail, since a collection initializer calls Add for each entry.
    /// </summary>
    private static readonly Dictionary<string, LintProfile> MessageProfile = new Dictionary<string, LintProfile>()
    {
        {"GM1000", LintProfile.minimum},
        {"GM1001", LintProfile.minimum},
        {"GM1002", LintProfile.minimum},
        {"GM1003", LintProfile.minimum},
        {"GM1004", LintProfile.minimum},
        {"GM1005", LintProfile.minimum},
        {"GM1006", LintProfile.minimum},
        {"GM1007", LintProfile.minimum},
        {"GM1008", LintProfile.minimum},
        {"GM1009", LintProfile.exhaustive},
        {"GM1010", LintProfile.exhaustive},
        {"GM1011", LintProfile.exhaustive},
        {"GM1012", LintProfile.minimum},
        {"GM1013", LintProfile.exhaustive},
        {"GM1014", LintProfile.minimum},
        {"GM1015", LintProfile.minimum},
        {"GM1016", LintProfile.minimum},
        {"GM1017", LintProfile.minimum},
        {"GM1019", LintProfile.exhaustive},
        {"GM1020", LintProfile.exhaustive},
        {"GM1021", LintProfile.minimum},
        {"GM1022", LintProfile.minimum},
        {"GM1023", LintProfile.minimum},
        {"GM1024", LintProfile.minimum},
        {"GM1025", LintProfile.minimum},
        {"GM1026", LintProfile.minimum},
        {"GM1027", LintProfile.minimum},
        {"GM1028", LintProfile.exhaustive},
        {"GM1029", LintProfile.exhaustive},
        {"GM1030", LintProfile.minimum},
        {"GM1031", LintProfile.minimum},
        {"GM1032", LintProfile.minimum},
        {"GM1033", LintProfile.minimum},
        {"GM1034", LintProfile.minimum},
        {"GM1035", LintProfile.exhaustive},
        {"GM1036", LintProfile.minimum},
        {"GM1037", LintProfile.minimum},
        {"GM1038", LintProfile.minimum},
        {"GM1039", LintProfile.minimum},
        {"GM1040", LintProfile.minimum},
        {"GM1041", LintProfile.exhaustive},
        {"GM1042", LintProfile.exhaustive},
        {"GM1043", LintProfile.exhaustive},
        {"GM1044", LintProfile.exhaustive},
        {"GM1045", LintProfile.exhaustive},
        {"GM1046", LintProfile.exhaustive},
        {"GM1048", LintProfile.exhaustive},
        {"GM1049", LintProfile.exhaustive},
        {"GM1050", LintProfile.minimum},
        {"GM1051", LintProfile.minimum},
        {"GM1052", LintProfile.exhaustive},
        {"GM1054", LintProfile.minimum},
        {"GM1055", LintProfile.minimum},
        {"GM1056", LintProfile.exhaustive},
        {"GM1057", LintProfile.minimum},
        {"GM1058", LintProfile.exhaustive},
        {"GM1059", LintProfile.minimum},
        {"GM1060", LintProfile.exhaustive},
        {"GM1062", LintProfile.exhaustive},
        {"GM1063", LintProfile.exhaustive},
        {"GM1064", LintProfile.minimum},
        {"GM1100", LintProfile.minimum},

        {"GM2000", LintProfile.strong},
        {"GM2001", LintProfile.exhaustive},
        {"GM2002", LintProfile.strong},
        {"GM2003", LintProfile.strong},
        {"GM2004", LintProfile.strong},
        {"GM2005", LintProfile.strong},
        {"GM2006", LintProfile.strong},
        {"GM2007", LintProfile.minimum},
        {"GM2008", LintProfile.strong},
        {"GM2009", LintProfile.strong},
        {"GM2010", LintProfile.strong},
        {"GM2011", LintProfile.strong},
        {"GM2012", LintProfile.strong},
        {"GM2013", LintProfile.strong},
        {"GM2014", LintProfile.strong},
        {"GM2015", LintProfile.strong},
        {"GM2016", LintProfile.exhaustive},
        {"GM2017", LintProfile.exhaustive},
        {"GM2018", LintProfile.exhaustive},
        {"GM2019", LintProfile.strong},
        {"GM2020", LintProfile.exhaustive},
        {"GM2021", LintProfile.exhaustive},
        {"GM2022", LintProfile.exhaustive},
        {"GM2023", LintProfile.exhaustive},
        {"GM2025", LintProfile.exhaustive},
        {"GM2026", LintProfile.strong},
        {"GM2027", LintProfile.strong},
        {"GM2028", LintProfile.strong},
        {"GM2029", LintProfile.strong},
        {"GM2030", LintProfile.strong},
        {"GM2031", LintProfile.strong},
        {"GM2032", LintProfile.strong},
        {"GM2033", LintProfile.strong},
        {"GM2034", LintProfile.strong},
        {"GM2035", LintProfile.strong},
        {"GM2036", LintProfile.strong},
        {"GM2037", LintProfile.strong},
        {"GM2038", LintProfile.exhaustive},
        {"GM2039", LintProfile.minimum},
        {"GM2040", LintProfile.exhaustive},
        {"GM2041", LintProfile.strong},
        {"GM2042", LintProfile.strong},
        {"GM2043", LintProfile.minimum},
        {"GM2044", LintProfile.minimum},
        {"GM2045", LintProfile.minimum},
        {"GM2046", LintProfile.strong},
        {"GM2047", LintProfile.minimum},
        {"GM2048", LintProfile.strong},
        {"GM2049", LintProfile.strong},
        {"GM2050", LintProfile.strong},
        {"GM2051", LintProfile.strong},
        {"GM2052", LintProfile.strong},
        {"GM2053", LintProfile.strong},
        {"GM2054", LintProfile.strong},
        {"GM2055", LintProfile.strong},
        {"GM2056", LintProfile.strong},
        {"GM2057", LintProfile.strong},
        {"GM2058", LintProfile.strong},
        {"GM2059", LintProfile.strong},
        {"GM2060", LintProfile.strong},
        {"GM2061", LintProfile.minimum},
        {"GM2062", LintProfile.strong},
        {"GM2063", LintProfile.strong},
        {"GM2064", LintProfile.minimum},
    };

    /// <summary>
    /// Per-instance map from a code to the metadata built from its property, filled once in the
    /// constructor and only read afterwards, by Get. Its keys come from LintMessageMetadata.Code
    /// rather than from the property name, so Get finds a code only under whatever string the
    /// metadata reports.
    /// </summary>
    private readonly Dictionary<string, LintMessageMetadata> propertyInfoCache;

    /// <summary>
    /// Selected LintProfile level. It carries a Prefs attribute like the codes do, but the
    /// constructor skips it when building the cache, so Get never returns metadata for it. Nothing
    /// in this class reads it: IsMessageProhibitedInProfile takes the profile as a parameter
    /// instead.
    /// </summary>
    [Prefs("Profile", 1, "Profile", "Feather_Profile", PrefRefreshType.intellisense)]
    public LintProfile Profile { get; set; }

    /// <summary>
    /// Each code property follows this pattern: the Prefs arguments repeat the code string, give
    /// its number, a display text that starts with the code, the code prefixed with Feather_, and
    /// mostly PrefRefreshType.intellisense. The property holds the LintType for that code, starting
    /// from the value the constructor assigns.
    /// </summary>
    [Prefs("GM1000", 1000, "GM1000 - No enclosing loop from which to break.", "Feather_GM1000", PrefRefreshType.intellisense)]
    public LintType GM1000 { get; set; }

    [Prefs("GM1001", 1001, "GM1001 - No enclosing loop from which to continue.", "Feather_GM1001", PrefRefreshType.intellisense)]
    public LintType GM1001 { get; set; }

    [Prefs("GM1002", 1002, "GM1002 - globalvar does not support inline initializers.", "Feather_GM1002", PrefRefreshType.intellisense)]
    public LintType GM1002 { get; set; }

    [Prefs("GM1003", 1003, "GM1003 - Enum assignment must be integer assignment.", "Feather_GM1003", PrefRefreshType.intellisense)]
    public LintType GM1003 { get; set; }

    /// <summary>
    /// The braces in the text are composite-format slots. GM1004 has two of them, the repeated enum
    /// value first and the enum name second, so whatever formats this text must supply both values
    /// in that order.
    /// </summary>
    [Prefs("GM1004", 1004, "GM1004 - The enum value '{0}' has already been previously defined in the enum '{1}'.", "Feather_GM1004", PrefRefreshType.intellisense)]
    public LintType GM1004 { get; set; }

    [Prefs("GM1005", 1005, "GM1005 - Argument must be provided.", "Feather_GM1005", PrefRefreshType.intellisense)]
    public LintType GM1005 { get; set; }

    [Prefs("GM1006", 1006, "GM1006 - The enum '{0}' has already been previously declared.", "Feather_GM1006", PrefRefreshType.intellisense)]
    public LintType GM1006 { get; set; }

    [Prefs("GM1007", 1007, "GM1007 - Left-hand side of an assignment must be a variable.", "Feather_GM1007", PrefRefreshType.intellisense)]
    public LintType GM1007 { get; set; }

    [Prefs("GM1008", 1008, "GM1008 - The variable '{0}' is readonly and cannot be assigned to.", "Feather_GM1008", PrefRefreshType.intellisense)]
    public LintType GM1008 { get; set; }

    /// <summary>
    /// GM1009 and GM1010 use three slots, with {2} appearing first in the sentence, so argument
    /// order does not follow reading order: the operation goes in the third argument and the two
    /// types in the first and second.
    /// </summary>
    [Prefs("GM1009", 1009, "GM1009 - Operation {2} between types '{0}' and '{1}' may result in unexpected behavior or an error during runtime.", "Feather_GM1009", PrefRefreshType.intellisense)]
    public LintType GM1009 { get; set; }

    [Prefs("GM1010", 1010, "GM1010 - Cannot perform {2} operation between types '{0}' and '{1}'.", "Feather_GM1010", PrefRefreshType.intellisense)]
    public LintType GM1010 { get; set; }

    [Prefs("GM1011", 1011, "GM1011 - Implicit cast of type '{0}' to '{1}' may result in unexpected behavior or an error during runtime.", "Feather_GM1011", PrefRefreshType.intellisense)]
    public LintType GM1011 { get; set; }

    [Prefs("GM1012", 1012, "GM1012 - Malformed variable addressing expression.", "Feather_GM1012", PrefRefreshType.intellisense)]
    public LintType GM1012 { get; set; }

    [Prefs("GM1013", 1013, "GM1013 - Reference to variable '{0}' which has not been previously declared in '{1}'.", "Feather_GM1013", PrefRefreshType.intellisense)]
    public LintType GM1013 { get; set; }

    [Prefs("GM1014", 1014, "GM1014 - The enum '{0}' does not contain the value '{1}'.", "Feather_GM1014", PrefRefreshType.intellisense)]
    public LintType GM1014 { get; set; }

    [Prefs("GM1015", 1015, "GM1015 - Cannot divide or modulo expression by 0.", "Feather_GM1015", PrefRefreshType.intellisense)]
    public LintType GM1015 { get; set; }

    [Prefs("GM1016", 1016, "GM1016 - A boolean literal was unexpected at this time.", "Feather_GM1016", PrefRefreshType.intellisense)]
    public LintType GM1016 { get; set; }

    [Prefs("GM1017", 1017, "GM1017 - The function '{0}' is deprecated and usage is discouraged.", "Feather_GM1017", PrefRefreshType.intellisense)]
    public LintType GM1017 { get; set; }

    /// <summary>
    /// In GM1019 and GM1020, {0} is the function, {1} the limit and {2} the count given. For
    /// example, a function taking at most 2 arguments called with 3 formats as "takes no more than
    /// 2 arguments but 3 are provided".
    /// </summary>
    [Prefs("GM1019", 1019, "GM1019 - The function '{0}' takes no more than {1} arguments but {2} are provided.", "Feather_GM1019", PrefRefreshType.intellisense)]
    public LintType GM1019 { get; set; }

    [Prefs("GM1020", 1020, "GM1020 - The function '{0}' takes no less than {1} arguments but {2} are provided.", "Feather_GM1020", PrefRefreshType.intellisense)]
    public LintType GM1020 { get; set; }

    [Prefs("GM1021", 1021, "GM1021 - The function or script '{0}' does not exist.", "Feather_GM1021", PrefRefreshType.intellisense)]
    public LintType GM1021 { get; set; }

    [Prefs("GM1022", 1022, "GM1022 - An assignment was expected at this time.", "Feather_GM1022", PrefRefreshType.intellisense)]
    public LintType GM1022 { get; set; }

    [Prefs("GM1023", 1023, "GM1023 - The constant '{0}' is deprecated and usage is discouraged.", "Feather_GM1023", PrefRefreshType.intellisense)]
    public LintType GM1023 { get; set; }

    [Prefs("GM1024", 1024, "GM1024 - The built-in variable '{0}' is deprecated and usage is discouraged.", "Feather_GM1024", PrefRefreshType.intellisense)]
    public LintType GM1024 { get; set; }

    [Prefs("GM1025", 1025, "GM1025 - A number literal was unexpected at this time.", "Feather_GM1025", PrefRefreshType.intellisense)]
    public LintType GM1025 { get; set; }

    [Prefs("GM1026", 1026, "GM1026 - Left-hand side of postfix expression must be a variable.", "Feather_GM1026", PrefRefreshType.intellisense)]
    public LintType GM1026 { get; set; }

    [Prefs("GM1027", 1027, "GM1027 - A string literal was unexpected at this time.", "Feather_GM1027", PrefRefreshType.intellisense)]
    public LintType GM1027 { get; set; }

    [Prefs("GM1028", 1028, "GM1028 - Accessor is intended for type of '{0}' but '{1}' appears instead.", "Feather_GM1028", PrefRefreshType.intellisense)]
    public LintType GM1028 { get; set; }

    [Prefs("GM1029", 1029, "GM1029 - Potentially dangerous or unintended implicit cast from '{0}' to '{1}'.", "Feather_GM1029", PrefRefreshType.intellisense)]
    public LintType GM1029 { get; set; }

    [Prefs("GM1030", 1030, "GM1030 - The identifier '{0}' is reserved and cannot be used as a variable name.", "Feather_GM1030", PrefRefreshType.intellisense)]
    public LintType GM1030 { get; set; }

    [Prefs("GM1031", 1031, "GM1031 - The name '{0}' is an asset or constant and cannot be assigned to.", "Feather_GM1031", PrefRefreshType.intellisense)]
    public LintType GM1031 { get; set; }

    [Prefs("GM1032", 1032, "GM1032 - No references to arguments {0} but references argument {1}", "Feather_GM1032", PrefRefreshType.intellisense)]
    public LintType GM1032 { get; set; }

    [Prefs("GM1033", 1033, "GM1033 - Possibly unintended or misplaced semicolon.", "Feather_GM1033", PrefRefreshType.intellisense)]
    public LintType GM1033 { get; set; }

    [Prefs("GM1034", 1034, "GM1034 - Argument cannot be referenced outside of script or function.", "Feather_GM1034", PrefRefreshType.intellisense)]
    public LintType GM1034 { get; set; }

    [Prefs("GM1035", 1035, "GM1035 - Return type differs from previously established return type.", "Feather_GM1035", PrefRefreshType.intellisense)]
    public LintType GM1035 { get; set; }

    [Prefs("GM1036", 1036, "GM1036 - Array cannot be indexed in this way.", "Feather_GM1036", PrefRefreshType.intellisense)]
    public LintType GM1036 { get; set; }

    [Prefs("GM1037", 1037, "GM1037 - Static variables cannot be declared outside of a function.", "Feather_GM1037", PrefRefreshType.intellisense)]
    public LintType GM1037 { get; set; }

    [Prefs("GM1038", 1038, "GM1038 - Macro with this name has been previously declared.", "Feather_GM1038", PrefRefreshType.intellisense)]
    public LintType GM1038 { get; set; }

    [Prefs("GM1039", 1039, "GM1039 - Recursive constructor function declaration.", "Feather_GM1039", PrefRefreshType.intellisense)]
    public LintType GM1039 { get; set; }

    [Prefs("GM1040", 1040, "GM1040 - argument# and argument[#] referencing cannot be mixed.", "Feather_GM1040", PrefRefreshType.intellisense)]
    public LintType GM1040 { get; set; }

    [Prefs("GM1041", 1041, "GM1041 - The type '{1}' appears where the type '{0}' is expected.", "Feather_GM1041", PrefRefreshType.intellisense)]
    public LintType GM1041 { get; set; }

    [Prefs("GM1042", 1042, "GM1042 - Parameter name '{0}' differs from '{1}' specified in jsdoc.", "Feather_GM1042", PrefRefreshType.intellisense)]
    public LintType GM1042 { get; set; }

    [Prefs("GM1043", 1043, "GM1043 - Potentially unintentional type reassignment from '{0}' to '{1}'.", "Feather_GM1043", PrefRefreshType.intellisense)]
    public LintType GM1043 { get; set; }

    /// <summary>
    /// The single {0} slot follows "one of the following:", so any list of constants has to arrive
    /// as one already-joined string.
    /// </summary>
    [Prefs("GM1044", 1044, "GM1044 - Constant is expected to be one of the following: {0}", "Feather_GM1044", PrefRefreshType.intellisense)]
    public LintType GM1044 { get; set; }

    [Prefs("GM1045", 1045, "GM1045 - Type '{0}' differs from type '{1}' specified in jsdoc.", "Feather_GM1045", PrefRefreshType.intellisense)]
    public LintType GM1045 { get; set; }

    [Prefs("GM1046", 1046, "GM1046 - Reference to non-existent '{0}': '{1}'.", "Feather_GM1046", PrefRefreshType.intellisense)]
    public LintType GM1046 { get; set; }

    [Prefs("GM1048", 1048, "GM1048 - The keyword 'other' does not resolve to anything in this scope and cannot be used.", "Feather_GM1048", PrefRefreshType.intellisense)]
    public LintType GM1048 { get; set; }

    [Prefs("GM1049", 1049, "GM1049 - This identifier cannot be captured in this context.", "Feather_GM1049", PrefRefreshType.intellisense)]
    public LintType GM1049 { get; set; }

    [Prefs("GM1050", 1050, "GM1050 - The identifier '{0}' is declared as a local variable and cannot be accessed in this way.", "Feather_GM1050", PrefRefreshType.intellisense)]
    public LintType GM1050 { get; set; }

    [Prefs("GM1051", 1051, "GM1051 - Macro expressions should not be terminated with a ';' semicolon.", "Feather_GM1051", PrefRefreshType.intellisense)]
    public LintType GM1051 { get; set; }

    [Prefs("GM1052", 1052, "GM1052 - The delete operator can only act on a variable of type 'struct'.", "Feather_GM1052", PrefRefreshType.intellisense)]
    public LintType GM1052 { get; set; }

    [Prefs("GM1054", 1054, "GM1054 - Cannot inherit from non-existent function '{0}'.", "Feather_GM1054", PrefRefreshType.intellisense)]
    public LintType GM1054 { get; set; }

    [Prefs("GM1055", 1055, "GM1055 - Cannot mix argument# and named parameters.", "Feather_GM1055", PrefRefreshType.intellisense)]
    public LintType GM1055 { get; set; }

    [Prefs("GM1056", 1056, "GM1056 - Bad practice to declare non-optional parameter after an optional parameter.", "Feather_GM1056", PrefRefreshType.intellisense)]
    public LintType GM1056 { get; set; }

    [Prefs("GM1057", 1057, "GM1057 - Cannot inherit due to cyclic reference.", "Feather_GM1057", PrefRefreshType.intellisense)]
    public LintType GM1057 { get; set; }

    [Prefs("GM1058", 1058, "GM1058 - Cannot 'new' the identifier '{0}' as it is not a constructor function.", "Feather_GM1058", PrefRefreshType.intellisense)]
    public LintType GM1058 { get; set; }

    [Prefs("GM1059", 1059, "GM1059 - The parameter '{0}' has been previously declared.", "Feather_GM1059", PrefRefreshType.intellisense)]
    public LintType GM1059 { get; set; }

    [Prefs("GM1060", 1060, "GM1060 - Dangerous call to variable of type '{0}'.", "Feather_GM1060", PrefRefreshType.intellisense)]
    public LintType GM1060 { get; set; }

    [Prefs("GM1062", 1062, "GM1062 - Malformed type '{0}' in jsdoc.", "Feather_GM1062", PrefRefreshType.intellisense)]
    public LintType GM1062 { get; set; }

    [Prefs("GM1063", 1063, "GM1063 - Ternary may yield differing types '{0}' and '{1}'.", "Feather_GM1063", PrefRefreshType.intellisense)]
    public LintType GM1063 { get; set; }

    [Prefs("GM1064", 1064, "GM1064 - Redeclaration of global function '{0}' originally declared in '{1}'.", "Feather_GM1064", PrefRefreshType.intellisense)]
    public LintType GM1064 { get; set; }

    [Prefs("GM1065", 1065, "GM1065 - Excessive dot dereferences.", "Feather_GM1065", PrefRefreshType.intellisense)]
    public LintType GM1065 { get; set; }

    /// <summary>
    /// GM1100 is numbered apart from the 1000–1064 run. In MessageProfile it is a minimum code, and
    /// the constructor gives it degug.
    /// </summary>
    [Prefs("GM1100", 1100, "GM1100 - Syntax Error", "Feather_GM1100", PrefRefreshType.intellisense)]
    public LintType GM1100 { get; set; }

    /// <summary>
    /// The GM2000 series begins here. In MessageProfile most of these codes map to strong, whereas
    /// the GM1000 series uses only minimum and exhaustive; GM2001, GM2007 and several others are
    /// the exceptions.
    /// </summary>
    [Prefs("GM2000", 2000, "GM2000 - Not all code paths call gpu_set_blendmode(bm_normal) before the end of the script.", "Feather_GM2000", PrefRefreshType.intellisense)]
    public LintType GM2000 { get; set; }

    [Prefs("GM2001", 2001, "GM2001 - Floating point comparison on integer division, use the '/' operator instead.", "Feather_GM2001", PrefRefreshType.intellisense)]
    public LintType GM2001 { get; set; }

    [Prefs("GM2002", 2002, "GM2002 - The function '{0}' is slow, consider alternatives.", "Feather_GM2002", PrefRefreshType.intellisense)]
    public LintType GM2002 { get; set; }

    [Prefs("GM2003", 2003, "GM2003 - Not all code paths call shader_reset() before end of script.", "Feather_GM2003", PrefRefreshType.intellisense)]
    public LintType GM2003 { get; set; }

    [Prefs("GM2004", 2004, "GM2004 - This for statement does not use its index and can be written as a repeat statement instead.", "Feather_GM2004", PrefRefreshType.intellisense)]
    public LintType GM2004 { get; set; }

    [Prefs("GM2005", 2005, "GM2005 - Not all code paths call surface_reset_target() before end of script.", "Feather_GM2005", PrefRefreshType.intellisense)]
    public LintType GM2005 { get; set; }

    [Prefs("GM2006", 2006, "GM2006 - The draw function '{0}' is potentially called outside of a valid context.", "Feather_GM2006", PrefRefreshType.intellisense)]
    public LintType GM2006 { get; set; }

    [Prefs("GM2007", 2007, "GM2007 - var expression should be terminated with a ';' (semicolon.)", "Feather_GM2007", PrefRefreshType.intellisense)]
    public LintType GM2007 { get; set; }

    /// <summary>
    /// GM2008 through GM2011 cover vertex_begin/vertex_end pairing. All four are strong in
    /// MessageProfile and error by default, as are the vertex-format codes GM2012 through GM2015
    /// below.
    /// </summary>
    [Prefs("GM2008", 2008, "GM2008 - Opening another vertex batch before closing a previous vertex batch.", "Feather_GM2008", PrefRefreshType.intellisense)]
    public LintType GM2008 { get; set; }

    [Prefs("GM2009", 2009, "GM2009 - Closing a vertex batch without opening a vertex batch.", "Feather_GM2009", PrefRefreshType.intellisense)]
    public LintType GM2009 { get; set; }

    [Prefs("GM2010", 2010, "GM2010 - The function '{0}' cannot be called outside of a vertex_begin()/vertex_end() block.", "Feather_GM2010", PrefRefreshType.intellisense)]
    public LintType GM2010 { get; set; }

    [Prefs("GM2011", 2011, "GM2011 - Not all code paths call vertex_end() before the end of the script.", "Feather_GM2011", PrefRefreshType.intellisense)]
    public LintType GM2011 { get; set; }

    [Prefs("GM2012", 2012, "GM2012 - Opening another vertex format before closing a previous vertex format.", "Feather_GM2012", PrefRefreshType.intellisense)]
    public LintType GM2012 { get; set; }

    [Prefs("GM2013", 2013, "GM2013 - Closing a vertex format without opening a vertex format.", "Feather_GM2013", PrefRefreshType.intellisense)]
    public LintType GM2013 { get; set; }

    [Prefs("GM2014", 2014, "GM2014 - The function '{0}' cannot be called outside of a vertex_format_begin()/vertex_format_end() block.", "Feather_GM2014", PrefRefreshType.intellisense)]
    public LintType GM2014 { get; set; }

    [Prefs("GM2015", 2015, "GM2015 - Not all code paths call vertex_format_end() before the end of the script.", "Feather_GM2015", PrefRefreshType.intellisense)]
    public LintType GM2015 { get; set; }

    [Prefs("GM2016", 2016, "GM2016 - Instance variable '{0}' declared outside of Create event, declare with 'var' or move to Create event.", "Feather_GM2016", PrefRefreshType.intellisense)]
    public LintType GM2016 { get; set; }

    [Prefs("GM2017", 2017, "GM2017 - Inconsistent naming. Recommended name is '{0}'.", "Feather_GM2017", PrefRefreshType.intellisense)]
    public LintType GM2017 { get; set; }

    [Prefs("GM2018", 2018, "GM2018 - Potentially dangerous variable declaration.", "Feather_GM2018", PrefRefreshType.intellisense)]
    public LintType GM2018 { get; set; }

    [Prefs("GM2019", 2019, "GM2019 - Not all code paths call draw_set_valign(fa_top) before the end of the script.", "Feather_GM2019", PrefRefreshType.intellisense)]
    public LintType GM2019 { get; set; }

    [Prefs("GM2020", 2020, "GM2020 - all cannot be referenced in this way.", "Feather_GM2020", PrefRefreshType.intellisense)]
    public LintType GM2020 { get; set; }

    [Prefs("GM2021", 2021, "GM2021 - global cannot be referenced in this way.", "Feather_GM2021", PrefRefreshType.intellisense)]
    public LintType GM2021 { get; set; }

    [Prefs("GM2022", 2022, "GM2022 - Return value of a pure function is not being used.", "Feather_GM2022", PrefRefreshType.intellisense)]
    public LintType GM2022 { get; set; }

    [Prefs("GM2023", 2023, "GM2023 - Evaluation order of function calls in argument list not guaranteed between platforms.", "Feather_GM2023", PrefRefreshType.intellisense)]
    public LintType GM2023 { get; set; }

    /// <summary>
    /// GM2024 has no property and no MessageProfile entry, so Get throws for it and
    /// IsMessageProhibitedInProfile returns false for it.
    /// </summary>
    [Prefs("GM2025", 2025, "GM2025 - Reference to non-existent event '{0}'.", "Feather_GM2025", PrefRefreshType.intellisense)]
    public LintType GM2025 { get; set; }
    [Prefs("GM2026", 2026, "GM2026 - Not all code paths call draw_set_halign(fa_left) before the end of the script.", "Feather_GM2026", PrefRefreshType.intellisense)]
    public LintType GM2026 { get; set; }
    /// <summary>
    /// GM2027 through GM2030 cover draw_primitive pairing. All four default to error, but GM2028 is
    /// mapped to exhaustive while the other three are strong, so the closing-without-opening case
    /// can be filtered at a different level.
    /// </summary>
    [Prefs("GM2027", 2027, "GM2027 - Opening another primitive before closing a previous primitive.", "Feather_GM2027", PrefRefreshType.intellisense)]
    public LintType GM2027 { get; set; }
    [Prefs("GM2028", 2028, "GM2028 - Closing a primitive without opening a primitive.", "Feather_GM2028", PrefRefreshType.intellisense)]
    public LintType GM2028 { get; set; }
    [Prefs("GM2029", 2029, "GM2029 - The function '{0}' cannot be called outside of a draw_primitive_begin()/draw_primitive_end() block.", "Feather_GM2029", PrefRefreshType.intellisense)]
    public LintType GM2029 { get; set; }
    [Prefs("GM2030", 2030, "GM2030 - Not all code paths call draw_primitive_end() before the end of the script.", "Feather_GM2030", PrefRefreshType.intellisense)]
    public LintType GM2030 { get; set; }
    /// <summary>
    /// GM2031 through GM2034 cover file_find_first/file_find_close pairing. All four are strong in
    /// MessageProfile and error by default.
    /// </summary>
    [Prefs("GM2031", 2031, "GM2031 - Opening another File Find before closing a previous File Find.", "Feather_GM2031", PrefRefreshType.intellisense)]
    public LintType GM2031 { get; set; }
    [Prefs("GM2032", 2032, "GM2032 - Closing a File Find without opening a File Find.", "Feather_GM2032", PrefRefreshType.intellisense)]
    public LintType GM2032 { get; set; }
    [Prefs("GM2033", 2033, "GM2033 - The function '{0}' cannot be called outside of a file_find_first()/file_find_close() block.", "Feather_GM2033", PrefRefreshType.intellisense)]
    public LintType GM2033 { get; set; }
    [Prefs("GM2034", 2034, "GM2034 - Not all code paths call file_find_close() before the end of the script.", "Feather_GM2034", PrefRefreshType.intellisense)]
    public LintType GM2034 { get; set; }
    [Prefs("GM2035", 2035, "GM2035 - Not all code paths call gpu_pop_state() before end of script.", "Feather_GM2035", PrefRefreshType.intellisense)]
    public LintType GM2035 { get; set; }
    [Prefs("GM2036", 2036, "GM2036 - Allocated resource not released.", "Feather_GM2036", PrefRefreshType.intellisense)]
    public LintType GM2036 { get; set; }
    [Prefs("GM2037", 2037, "GM2037 - Dangerous resource allocation. {0}", "Feather_GM2037", PrefRefreshType.intellisense)]
    public LintType GM2037 { get; set; }
    [Prefs("GM2038", 2038, "GM2038 - Modifications to array not visible outside of script.", "Feather_GM2038", PrefRefreshType.intellisense)]
    public LintType GM2038 { get; set; }
    [Prefs("GM2039", 2039, "GM2039 - Call to execute a global script resource like a function is deprecated.", "Feather_GM2039", PrefRefreshType.intellisense)]
    public LintType GM2039 { get; set; }
    /// <summary>
    /// From GM2040 through GM2060 the Prefs attribute gets only four arguments, with no
    /// PrefRefreshType. These codes get whatever refresh behaviour Prefs applies when that argument
    /// is left out.
    /// </summary>
    [Prefs("GM2040", 2040, "GM2040 - Call to event_inherited() in object with no parent event.", "Feather_GM2040")]
    public LintType GM2040 { get; set; }
    [Prefs("GM2041", 2041, "GM2041 - Not all code paths call gpu_push_state() before end of script.", "Feather_GM2041")]
    public LintType GM2041 { get; set; }
    [Prefs("GM2042", 2042, "GM2042 - Inconsistent stack depth for gpu_push_state()/gpu_pop_state() blocks. All branches should call these functions an equal number of times.", "Feather_GM2042")]
    public LintType GM2042 { get; set; }
    [Prefs("GM2043", 2043, "GM2043 - Attempting to access the local variable '{0}' outside of the scope it was defined in.", "Feather_GM2043")]
    public LintType GM2043 { get; set; }
    [Prefs("GM2044", 2044, "GM2044 - Local variable '{0}' is already declared.", "Feather_GM2044")]
    public LintType GM2044 { get; set; }
    [Prefs("GM2045", 2045, "GM2045 - Local variable '{0}' is unset before reading it.", "Feather_GM2045")]
    public LintType GM2045 { get; set; }
    [Prefs("GM2046", 2046, "GM2046 - Inconsistent stack depth for surface_set_target()/surface_reset_target() blocks. All branches should call these functions the same number of times.", "Feather_GM2046")]
    public LintType GM2046 { get; set; }
    [Prefs("GM2047", 2047, "GM2047 - Unreachable code.", "Feather_GM2047")]
    public LintType GM2047 { get; set; }
    /// <summary>
    /// GM2048 through GM2056 each name a GPU state call expected before the script ends. All are
    /// strong in MessageProfile and error by default.
    /// </summary>
    [Prefs("GM2048", 2048, "GM2048 - Not all code paths call gpu_set_blendenable(true) before the end of the script.", "Feather_GM2048")]
    public LintType GM2048 { get; set; }
    [Prefs("GM2049", 2049, "GM2049 - Not all code paths call gpu_set_zfunc(cmpfunc_lessequal) before the end of the script.", "Feather_GM2049")]
    public LintType GM2049 { get; set; }
    [Prefs("GM2050", 2050, "GM2050 - Not all code paths call gpu_set_fog(false, c_black, 0, 1) before the end of the script.", "Feather_GM2050")]
    public LintType GM2050 { get; set; }
    [Prefs("GM2051", 2051, "GM2051 - Not all code paths call gpu_set_cullmode(cull_noculling) before the end of the script.", "Feather_GM2051")]
    public LintType GM2051 { get; set; }
    [Prefs("GM2052", 2052, "GM2052 - Not all code paths call gpu_set_colourwriteenable(true, true, true, true) before the end of the script.", "Feather_GM2052")]
    public LintType GM2052 { get; set; }
    [Prefs("GM2053", 2053, "GM2053 - Not all code paths call gpu_set_alphatestenable(false) before the end of the script.", "Feather_GM2053")]
    public LintType GM2053 { get; set; }
    [Prefs("GM2054", 2054, "GM2054 - Not all code paths call gpu_set_alphatestref(0) before the end of the script.", "Feather_GM2054")]
    public LintType GM2054 { get; set; }
    [Prefs("GM2055", 2055, "GM2055 - Not all code paths call gpu_set_texfilter(false) before the end of the script.", "Feather_GM2055")]
    public LintType GM2055 { get; set; }
    [Prefs("GM2056", 2056, "GM2056 - Not all code paths call gpu_set_texrepeat(false) before the end of the script.", "Feather_GM2056")]
    public LintType GM2056 { get; set; }
    [Prefs("GM2057", 2057, "GM2057 - Allocated resource is never destroyed before the end of the script.", "Feather_GM2057")]
    public LintType GM2057 { get; set; }
    [Prefs("GM2058", 2058, "GM2058 - This assignment potentially introduces a memory leak.", "Feather_GM2058")]
    public LintType GM2058 { get; set; }
    [Prefs("GM2059", 2059, "GM2059 - Attempting to deallocate a resource after it has already been deallocated.", "Feather_GM2059")]
    public LintType GM2059 { get; set; }
    [Prefs("GM2060", 2060, "GM2060 - Potentially dangerous resource deallocation. You may be trying to destroy a resource that is not yet fully initialised.", "Feather_GM2060")]
    public LintType GM2060 { get; set; }

    /// <summary>
    /// From GM2061 on, the attributes pass PrefRefreshType.intellisense again.
    /// </summary>
    [Prefs("GM2061", 2061, "GM2061 - Opportunity to use nullish coalesce operator.", "Feather_GM2061", PrefRefreshType.intellisense)]
    public LintType GM2061 { get; set; }
    [Prefs("GM2062", 2062, "GM2062 - Not all code paths call draw_set_colour(c_white) before the end of the script.", "Feather_GM2062", PrefRefreshType.intellisense)]
    public LintType GM2062 { get; set; }
    [Prefs("GM2063", 2063, "GM2063 - Not all code paths call draw_set_alpha(1) before the end of the script.", "Feather_GM2063", PrefRefreshType.intellisense)]
    public LintType GM2063 { get; set; }

    /// <summary>
    /// Last code property; its number matches the last MessageProfile entry.
    /// </summary>
    [Prefs("GM2064", 2064, "GM2064 - Variable '{0}' does not exist in object's Variable Definitions.", "Feather_GM2064", PrefRefreshType.intellisense)]
    public LintType GM2064 { get; set; }

    /// <summary>
    /// Builds the metadata cache first and assigns defaults second. While each LintMessageMetadata
    /// is being created, none of the values below are set yet; every entry receives this instance,
    /// not a value.
    /// </summary>
    public LintDatabase()
    {
        // Created here rather than at the field declaration, so every constructed LintDatabase
        // reflects and builds its own cache.
        propertyInfoCache = new Dictionary<string, LintMessageMetadata>();
        // The fixed typeof(LintDatabase) is used instead of GetType(), so extra properties on a
        // derived class are not picked up. GetProperties() with no flags returns public instance
        // and static properties in no guaranteed order. The order does not matter here, because
        // entries are keyed by code.
        PropertyInfo[] propertyInfos = typeof(LintDatabase).GetProperties();
        // Every public property is visited; those without a Prefs attribute are filtered out below
        // rather than rejected.
        foreach (PropertyInfo propertyInfo in propertyInfos)
        {
            // Profile is skipped by name because it has a Prefs attribute too. Otherwise
            // FromPropertyInfo would return metadata for it and it would be added to the cache
            // like a code.
            if (propertyInfo.Name == nameof(Profile))
                continue;

            // Returns null for a property without a Prefs attribute. Its null-argument checks
            // cannot fire here, because the loop passes items from GetProperties and this.
            LintMessageMetadata metadata = FromPropertyInfo(propertyInfo, this);
            if (metadata is null)
                continue;
            // Dictionary.Add throws ArgumentException if two properties produce metadata with the
            // same Code. The constructor then fails instead of letting one entry replace another.
            propertyInfoCache.Add(metadata.Code, metadata);
        }

        // Default profile. It is only stored; filtering uses whatever profile callers pass to
        // IsMessageProhibitedInProfile.
        Profile = LintProfile.exhaustive;
        // The per-code defaults are separate from MessageProfile. For example, GM1009 defaults to
        // error here yet is mapped to exhaustive there, and GM2045 is a minimum code that defaults
        // to degug. Changing one table does not change the other.
        GM1000 = LintType.degug;
        GM1001 = LintType.degug;
        GM1002 = LintType.degug;
        GM1003 = LintType.degug;
        GM1004 = LintType.degug;
        GM1005 = LintType.degug;
        GM1006 = LintType.degug;
        GM1007 = LintType.degug;
        GM1008 = LintType.degug;
        GM1009 = LintType.error;
        GM1010 = LintType.degug;
        GM1011 = LintType.error;
        GM1012 = LintType.degug;
        GM1013 = LintType.degug;
        GM1014 = LintType.degug;
        GM1015 = LintType.degug;
        GM1016 = LintType.degug;
        GM1017 = LintType.error;
        GM1019 = LintType.degug;
        GM1020 = LintType.degug;
        GM1021 = LintType.degug;
        GM1022 = LintType.degug;
        GM1023 = LintType.error;
        GM1024 = LintType.error;
        GM1025 = LintType.degug;
        GM1026 = LintType.degug;
        GM1027 = LintType.degug;
        GM1028 = LintType.degug;
        GM1029 = LintType.error;
        GM1030 = LintType.degug;
        GM1031 = LintType.degug;
        GM1032 = LintType.degug;
        GM1033 = LintType.error;
        GM1034 = LintType.degug;
        GM1035 = LintType.error;
        GM1036 = LintType.degug;
        GM1037 = LintType.degug;
        GM1038 = LintType.error;
        GM1039 = LintType.degug;
        GM1040 = LintType.degug;
        GM1041 = LintType.degug;
        // GM1042 is the only GM1000-series code that defaults to warn.
        GM1042 = LintType.warn;
        GM1043 = LintType.error;
        GM1044 = LintType.error;
        GM1045 = LintType.error;
        GM1046 = LintType.degug;
        GM1048 = LintType.degug;
        GM1049 = LintType.degug;
        GM1050 = LintType.degug;
        GM1051 = LintType.error;
        GM1052 = LintType.degug;
        GM1054 = LintType.degug;
        GM1055 = LintType.degug;
        GM1056 = LintType.error;
        GM1057 = LintType.degug;
        GM1058 = LintType.degug;
        GM1059 = LintType.degug;
        GM1060 = LintType.error;
        GM1062 = LintType.error;
        GM1063 = LintType.error;
        GM1064 = LintType.degug;
        GM1100 = LintType.degug;
        // Most GM2000-series defaults are error. The warn ones are GM2002, GM2004, GM2017, GM2047
        // and GM2061, and the degug ones are GM2020, GM2021 and GM2045.
        GM2000 = LintType.error;
        GM2001 = LintType.error;
        GM2002 = LintType.warn;
        GM2003 = LintType.error;
        GM2004 = LintType.warn;
        GM2005 = LintType.error;
        GM2006 = LintType.error;
        GM2007 = LintType.error;
        GM2008 = LintType.error;
        GM2009 = LintType.error;
        GM2010 = LintType.error;
        GM2011 = LintType.error;
        GM2012 = LintType.error;
        GM2013 = LintType.error;
        GM2014 = LintType.error;
        GM2015 = LintType.error;
        GM2016 = LintType.error;
        GM2017 = LintType.warn;
        GM2018 = LintType.error;
        GM2019 = LintType.error;
        GM2020 = LintType.degug;
        GM2021 = LintType.degug;
        GM2022 = LintType.error;
        GM2023 = LintType.error;
        GM2025 = LintType.error;
        GM2026 = LintType.error;
        GM2027 = LintType.error;
        GM2028 = LintType.error;
        GM2029 = LintType.error;
        GM2030 = LintType.error;
        GM2031 = LintType.error;
        GM2032 = LintType.error;
        GM2033 = LintType.error;
        GM2034 = LintType.error;
        GM2035 = LintType.error;
        GM2036 = LintType.error;
        GM2037 = LintType.error;
        GM2038 = LintType.error;
        GM2039 = LintType.error;
        GM2040 = LintType.error;
        GM2041 = LintType.error;
        GM2042 = LintType.error;
        GM2043 = LintType.error;
        GM2044 = LintType.error;
        GM2045 = LintType.degug;
        GM2046 = LintType.error;
        GM2047 = LintType.warn;
        GM2048 = LintType.error;
        GM2049 = LintType.error;
        GM2050 = LintType.error;
        GM2051 = LintType.error;
        GM2052 = LintType.error;
        GM2053 = LintType.error;
        GM2054 = LintType.error;
        GM2055 = LintType.error;
        GM2056 = LintType.error;
        GM2057 = LintType.error;
        GM2058 = LintType.error;
        GM2059 = LintType.error;
        GM2060 = LintType.error;
        GM2061 = LintType.warn;
        GM2062 = LintType.error;
        GM2063 = LintType.error;
        // After this assignment the instance is fully set up, and Get can serve every cached code.
        GM2064 = LintType.error;
    }

    /// <summary>
    /// Returns the cached metadata for an exact, case-sensitive code such as "GM1009". An unknown
    /// code such as "GM1018" throws ArgumentException naming the code parameter. A null code throws
    /// ArgumentNullException from TryGetValue itself, before this message is reached.
    /// </summary>
    public LintMessageMetadata Get(string code)
    {
        // TryGetValue does the presence check and the fetch in one lookup.
        if (!propertyInfoCache.TryGetValue(code, out LintMessageMetadata metadata))
            throw new ArgumentException($"The lint code '{code}' could not be found in the database.", nameof(code));

        return metadata;
    }

    /// <summary>
    /// Answers from MessageProfile alone. The instance's Profile property and its per-code LintType
    /// values play no part.
    /// </summary>
    public bool IsMessageProhibitedInProfile(string code, LintProfile profile)
    {
        // Null or empty codes return false before the lookup, which also keeps TryGetValue from
        // throwing on null.
        if (string.IsNullOrEmpty(code))
            return false;

        // Codes absent from the table count as allowed under every profile.
        if (!MessageProfile.TryGetValue(code, out LintProfile codeProfile))
            return false;

        // Enum comparison uses the underlying integers, so the result rests on the declared order
        // of LintProfile members. A code is never prohibited under its own level, since a value
        // never exceeds itself: GM2000 with profile strong gives strong > strong, which is false.
        // GM2001 with profile strong is prohibited only if exhaustive's underlying value is
        // greater than strong's.
        return codeProfile > profile;
    }

    /// <summary>
    /// Builds one cache entry from a property. Because it is static, it takes the database
    /// explicitly and hands the new entry both the PropertyInfo and that instance.
    /// </summary>
    private static LintMessageMetadata FromPropertyInfo(PropertyInfo info, LintDatabase lintDatabase)
    {
        // The guards run before any attribute is read, so a null argument fails here with the
        // parameter named.
        if (info is null)
            throw new ArgumentNullException(nameof(info));
        if (lintDatabase is null)
            throw new ArgumentNullException(nameof(lintDatabase));

        // GetCustomAttribute<T> returns null when the attribute is absent and throws
        // AmbiguousMatchException if more than one Prefs attribute applies to the property.
        Prefs prefs = info.GetCustomAttribute<Prefs>();
        // Null here tells the constructor to skip the property rather than fail.
        if (prefs is null)
            return null;

        // The entry is built from the attribute's full_name plus the property and the database.
        // The constructor then reads the cache key back from the resulting metadata's Code.
        return new LintMessageMetadata(prefs.full_name, info, lintDatabase);
    }
}
