// IDE stand-in: the preferences store ([Prefs] attributes, registration, typed reads, change events, the saved file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using SolbeTec.Components.Preferences;
using SolbeTec.Events;

namespace SolbeTec.Components.Preferences
{
    public enum PrefRefreshType { none, intellisense }
}

namespace SolbeTec.Core.Utils.Preferences
{
    public enum ePrefType { PREF_BOOL, PREF_INT, PREF_STRING, PREF_ENUM, PREF_FILE, PREF_COLOUR, CheckBox, BigTextInCategory, NamingRule }

    /// <summary>Marks a preference property. full_name is the key; PREF_FILE properties are nested objects whose keys are relative to it.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Prefs : Attribute
    {
        public string full_name;
        public string label;
        public ePrefType type;

        public Prefs(string full_name, int order, string label, string locKey, string refresh, ePrefType type)
        {
            this.full_name = full_name;
            this.label = label;
            this.type = type;
        }

        public Prefs(string full_name, string label, string locKey, string refresh, ePrefType type)
            : this(full_name, 0, label, locKey, refresh, type) { }

        public Prefs(string full_name, int order, string label, string locKey, ePrefType type)
            : this(full_name, order, label, locKey, null, type) { }

        public Prefs(string full_name, int order, string label, string locKey, PrefRefreshType refresh)
            : this(full_name, order, label, locKey, null, ePrefType.PREF_ENUM) { }

        public Prefs(string full_name, int order, string label, string locKey)
            : this(full_name, order, label, locKey, null, ePrefType.PREF_ENUM) { }
    }

    /// <summary>
    /// Preference values kept as text by full key ("cloud.Feather Settings.Enabled",
    /// "cloud.Feather Settings.Message Severity.GM1000"); saved as JSON in the user directory.
    /// </summary>
    public static class PreferencesManager
    {
        public const string FileName = "preferences.json";

        public static readonly EventHook<Action<List<string>>> OnChange = new EventHook<Action<List<string>>>();
        public static readonly EventHook<Action> OnLoaded = new EventHook<Action>();

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>();
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        private static readonly HashSet<Type> Registered = new HashSet<Type>();
        private static readonly List<string> Pending = new List<string>();
        private static int updating;

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        public static string FilePath => Path.Combine(MacroExpansion.Expand("${user_directory}"), FileName);

        /// <summary>Records the keys, types and constructor defaults of a preferences class.</summary>
        public static void Register(Type type)
        {
            lock (Sync)
                Registered.Add(type);
            Walk(Activator.CreateInstance(type), "", (key, p, owner) =>
            {
                lock (Sync)
                {
                    Types[key] = p.PropertyType;
                    Defaults[key] = ToText(p.GetValue(owner));
                }
            });
        }

        /// <summary>A new T with its [Prefs] properties set from the stored values (constructor defaults elsewhere).</summary>
        public static T Get<T>()
        {
            T prefs = Activator.CreateInstance<T>();
            Walk(prefs, "", (key, p, owner) =>
            {
                string text;
                lock (Sync)
                    if (!Values.TryGetValue(key, out text))
                        return;
                p.SetValue(owner, FromText(text, p.PropertyType));
            });
            return prefs;
        }

        public static T Get<T>(string key)
        {
            string text;
            lock (Sync)
                if (!Values.TryGetValue(key, out text) && !Defaults.TryGetValue(key, out text))
                    return default;
            return (T)FromText(text, typeof(T));
        }

        public static void UpdateBegin()
        {
            lock (Sync)
                updating++;
        }

        /// <summary>Ends an update; the outermost one raises OnChange once with the keys that changed.</summary>
        public static void UpdateEnd()
        {
            List<string> changed;
            lock (Sync)
            {
                if (--updating > 0 || Pending.Count == 0)
                    return;
                changed = new List<string>(Pending);
                Pending.Clear();
            }
            OnChange.Fire(h => h(changed));
        }

        /// <summary>Stores every [Prefs] value of the object.</summary>
        public static void Set(object prefs)
        {
            bool known;
            lock (Sync)
                known = Registered.Contains(prefs.GetType());
            if (!known)
                Register(prefs.GetType());
            UpdateBegin();
            Walk(prefs, "", (key, p, owner) => Store(key, ToText(p.GetValue(owner))));
            UpdateEnd();
        }

        /// <summary>
        /// Sets one preference from text, converted to the registered property's type (bool, number,
        /// enum name, colour "r,g,b,a", JSON for objects); unknown keys keep the text as it is.
        /// </summary>
        public static void SetValue(string key, string text)
        {
            Type type;
            lock (Sync)
                Types.TryGetValue(key, out type);
            UpdateBegin();
            Store(key, type == null ? text : ToText(FromText(text, type)));
            UpdateEnd();
        }

        public static void Save(string path, bool flush)
        {
            string dir = MacroExpansion.Expand(path);
            Directory.CreateDirectory(dir);
            SortedDictionary<string, string> copy;
            lock (Sync)
                copy = new SortedDictionary<string, string>(Values, StringComparer.Ordinal);
            File.WriteAllText(Path.Combine(dir, FileName), JsonSerializer.Serialize(copy, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        /// <summary>Reads the saved file of the user directory (if any), then fires OnLoaded.</summary>
        public static void Load()
        {
            string file = FilePath;
            if (File.Exists(file))
            {
                var saved = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
                lock (Sync)
                {
                    Values.Clear();
                    foreach (var kv in saved)
                        Values[kv.Key] = kv.Value;
                }
            }
            OnLoaded.Fire(h => h());
        }

        private static void Store(string key, string text)
        {
            lock (Sync)
            {
                if ((Values.TryGetValue(key, out string old) || Defaults.TryGetValue(key, out old)) && old == text)
                    return;
                Values[key] = text;
                if (!Pending.Contains(key))
                    Pending.Add(key);
            }
        }

        private static void Walk(object obj, string prefix, Action<string, PropertyInfo, object> leaf)
        {
            foreach (PropertyInfo p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Prefs prefs = p.GetCustomAttribute<Prefs>();
                if (prefs == null)
                    continue;
                string key = prefix + prefs.full_name;
                if (prefs.type != ePrefType.PREF_FILE)
                {
                    leaf(key, p, obj);
                    continue;
                }
                object nested = p.GetValue(obj);
                if (nested == null)
                    p.SetValue(obj, nested = Activator.CreateInstance(p.PropertyType));
                Walk(nested, key + ".", leaf);
            }
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case string s: return s;
                case Enum e: return e.ToString();
                case Colour c: return $"{c.red},{c.green},{c.blue},{c.alpha}";
                case IConvertible v: return v.ToString(CultureInfo.InvariantCulture);
                default: return JsonSerializer.Serialize(value, value.GetType(), Json);
            }
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (text.Length == 0 && !type.IsValueType)
                return null;
            if (type.IsEnum)
                return Enum.TryParse(type, text, false, out object exact) ? exact : Enum.Parse(type, text, true);
            if (type == typeof(Colour))
            {
                int[] c = text.Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
                return new Colour(c[0], c[1], c[2], c.Length > 3 ? c[3] : 255);
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return JsonSerializer.Deserialize(text, type, Json);
        }
    }
}
