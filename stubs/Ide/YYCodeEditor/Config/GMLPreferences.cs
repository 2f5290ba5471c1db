// IDE stand-in: the GML language preferences of the code editor.
using SolbeTec.Core.Utils.Preferences;

namespace YYCodeEditor.Config
{
    public class GMLPreferences
    {
        [Prefs("cloud.Languages.GML.USSpelling", 0, "US spelling", "GML_USSpelling", "intellisense", ePrefType.PREF_BOOL)]
        public bool USSpelling { get; set; }
    }
}
