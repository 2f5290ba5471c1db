// IDE stand-in: log, localised strings, the output console and search output, paths and the clipboard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SolbeTec.Core.Utils
{
    public enum eLog { All, YY_LOG_ERROR, ERROR, WARNING, INFO }

    public static class Log
    {
        public static void WriteLine(eLog level, string text) { Console.Error.WriteLine("[" + level + "] " + text); }

        public static void Write(eLog level, string text) { Console.Error.Write("[" + level + "] " + text); }
    }

    public static class ExceptionExtensions
    {
        public static string GenerateExceptionBlock(this Exception e)
        {
            return "---- " + e.GetType().Name + " ----\n" + e + "\n";
        }
    }

    /// <summary>Strings read from Strings/english.txt (lines "Key=Text") next to the running program.</summary>
    public static class Language
    {
        private static readonly Lazy<Dictionary<string, string>> Strings = new Lazy<Dictionary<string, string>>(() =>
        {
            var d = new Dictionary<string, string>();
            string file = Path.Combine(AppContext.BaseDirectory, "Strings", "english.txt");
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                }
            return d;
        });

        public static string GetString(string key, params object[] args)
        {
            string text = key != null && Strings.Value.TryGetValue(key, out string s) ? s : key;
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }
    }

    public enum eOutputStream { output, search }

    /// <summary>The IDE's output panels: in memory, per stream; the output stream is echoed to Console.Out.</summary>
    public static class StudioConsole
    {
        private static readonly Dictionary<eOutputStream, List<object>> Streams = new Dictionary<eOutputStream, List<object>>();
        private static int keys;

        public static void WriteLine(string format, params object[] args)
        {
            string text = args != null && args.Length > 0 ? string.Format(format, args) : format;
            Console.Out.WriteLine(text);
            Record(eOutputStream.output, text);
        }

        public static void Clear(eOutputStream stream)
        {
            lock (Streams)
                Streams.Remove(stream);
        }

        /// <summary>A key for one write session on a stream.</summary>
        public static int GetKey(eOutputStream stream) => Interlocked.Increment(ref keys);

        /// <summary>Adds the payload (each item of a list) to the stream.</summary>
        public static void Write(eOutputStream stream, int key, object payload)
        {
            if (payload is IEnumerable items && payload is not string)
                foreach (object item in items)
                    Record(stream, item);
            else
                Record(stream, payload);
        }

        /// <summary>What a stream holds, oldest first (strings and search results).</summary>
        public static IReadOnlyList<object> GetEntries(eOutputStream stream)
        {
            lock (Streams)
                return Streams.TryGetValue(stream, out var list) ? list.ToList() : new List<object>();
        }

        internal static void Record(eOutputStream stream, object entry)
        {
            lock (Streams)
            {
                if (!Streams.TryGetValue(stream, out var list))
                    Streams[stream] = list = new List<object>();
                list.Add(entry);
            }
        }
    }

    public static class YoYoPath
    {
        /// <summary>Joins the parts with '/' and expands macros such as ${current_skin}.</summary>
        public static string Combine(params string[] parts)
        {
            return MacroExpansion.Expand(string.Join("/", parts.Select(p => p.Replace('\\', '/').TrimEnd('/'))));
        }
    }

    public static class SystemClipboard
    {
        private static string text = "";

        public static void SetText(string value) { text = value ?? ""; }

        public static string GetText() => text;
    }
}
