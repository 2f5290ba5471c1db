// IDE stand-in: the open project, read from a folder (scripts, objects, rooms, timelines, other assets with optional N.yy fields).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace SolbeTec.Resources
{
    public partial class ProjectInfo
    {
        public static ProjectInfo Current { get; private set; }

        /// <summary>The project folder: full path, forward slashes, no trailing '/'.</summary>
        public string Directory { get; private set; }

        /// <summary>The top-level assets.</summary>
        public List<ResourceBase> Resources { get; } = new List<ResourceBase>();

        public FileWatcher Watcher { get; } = new FileWatcher();

        public sealed class FileWatcher
        {
            public bool Enabled = true;
            public bool Paused;
        }

        public static void PauseFileWatcher(bool pause)
        {
            if (Current != null)
                Current.Watcher.Paused = pause;
        }

        public ResourceBase FindResourceByName(string name, Type type = null)
        {
            lock (Resources)
                return Resources.FirstOrDefault(r => r.name == name && (type == null || type.IsInstanceOfType(r)));
        }

        /// <summary>Reads the project in the folder, makes it current and fires IDE.OnProjectLoaded.</summary>
        public static ProjectInfo Open(string folder)
        {
            Current?.Close();
            var p = new ProjectInfo { Directory = Path.GetFullPath(folder).Replace('\\', '/').TrimEnd('/') };
            var collisions = new List<(GMEvent, string)>();
            var fields = new List<(ResourceBase, string)>();
            foreach (IDEAssetData kind in IDEAssetData.Kinds)
            {
                string kindDir = p.Directory + "/" + kind.folder;
                if (!System.IO.Directory.Exists(kindDir))
                    continue;
                foreach (string dir in Sorted(System.IO.Directory.GetDirectories(kindDir)))
                {
                    var r = (ResourceBase)Activator.CreateInstance(kind.type);
                    r.name = Path.GetFileName(dir);
                    p.Resources.Add(r);
                    ReadCode(r, Sorted(System.IO.Directory.GetFiles(dir, "*.gml")).Select(Path.GetFileNameWithoutExtension), collisions);
                    string yy = dir + "/" + r.name + ".yy";
                    if (File.Exists(yy))
                        fields.Add((r, yy));
                }
            }
            foreach (var (e, objectName) in collisions)
                e.collisionObjectId = (GMObject)p.FindResourceByName(objectName, typeof(GMObject)) ?? new GMObject { name = objectName };
            foreach (var (r, yy) in fields)
                p.ApplyFields(r, yy);

            Current = p;
            lock (MacroExpansion.Values)
                MacroExpansion.Values["project_dir"] = p.Directory;
            IDE.OnProjectLoaded.Fire(h => h());
            return p;
        }

        /// <summary>Fires IDE.OnProjectClosed, then no project is current.</summary>
        public void Close()
        {
            if (Current != this)
                return;
            IDE.OnProjectClosed.Fire(h => h());
            Current = null;
            lock (MacroExpansion.Values)
                MacroExpansion.Values["project_dir"] = "";
        }

        private static IEnumerable<string> Sorted(IEnumerable<string> paths) => paths.OrderBy(x => x, StringComparer.Ordinal);

        /// <summary>Builds the code owners of an asset from its .gml file names.</summary>
        private static void ReadCode(ResourceBase r, IEnumerable<string> files, List<(GMEvent, string)> collisions)
        {
            switch (r)
            {
                case GMObject o:
                    foreach (string n in files)
                    {
                        int u = n.IndexOf('_');
                        int type = u < 0 ? -1 : Array.IndexOf(EventToString.Names, n.Substring(0, u));
                        var e = new GMEvent { name = n, parent = o, eventType = type };
                        if (type == EventToString.CollisionEvent)
                            collisions.Add((e, n.Substring(u + 1)));
                        else if (type < 0 || !int.TryParse(n.Substring(u + 1), out e.eventNum))
                            continue;
                        o.events.Add(e);
                    }
                    o.events.Sort((a, b) => a.eventType != b.eventType ? a.eventType - b.eventType : a.eventNum - b.eventNum);
                    break;
                case GMTimeline t:
                    foreach (string n in files)
                        if (n.StartsWith("moment_") && int.TryParse(n.Substring(7), out int num))
                        {
                            var m = new GMMoment { name = n, parent = t };
                            m.evnt = new GMEvent { name = n, parent = m, eventNum = num };
                            t.moments.Add(m);
                        }
                    t.moments.Sort((a, b) => a.evnt.eventNum - b.evnt.eventNum);
                    break;
                case GMRoom room:
                    foreach (string n in files)
                        if (n.StartsWith("InstanceCreationCode_"))
                            room.instances.Add(new GMRInstance { name = n.Substring(21), parent = room, hasCreationCode = true });
                    break;
                case GMSprite s:
                    s.frames.Add(new GMSpriteFrame { name = "0", parent = s });
                    break;
            }
        }

        /// <summary>
        /// Sets the asset's public fields from the JSON object in its .yy file: numbers, strings, bools,
        /// enum names, tag lists and resources by name; sprite "frames" is a count, room "instances" a list of names.
        /// </summary>
        private void ApplyFields(ResourceBase r, string file)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            foreach (JsonProperty jp in doc.RootElement.EnumerateObject())
            {
                if (r is GMSprite s && jp.Name == "frames")
                {
                    s.frames.Clear();
                    for (int i = 0; i < jp.Value.GetInt32(); i++)
                        s.frames.Add(new GMSpriteFrame { name = i.ToString(), parent = s });
                }
                else if (r is GMRoom room && jp.Name == "instances")
                {
                    foreach (JsonElement i in jp.Value.EnumerateArray())
                        if (!room.instances.Any(x => x.name == i.GetString()))
                            room.instances.Add(new GMRInstance { name = i.GetString(), parent = room });
                }
                else if (r.GetType().GetField(jp.Name) is FieldInfo f)
                {
                    f.SetValue(r, FieldValue(jp.Value, f.FieldType));
                }
            }
        }

        private object FieldValue(JsonElement v, Type t)
        {
            if (v.ValueKind == JsonValueKind.Null)
                return null;
            if (typeof(ResourceBase).IsAssignableFrom(t))
            {
                string n = v.GetString();
                ResourceBase found = FindResourceByName(n, t);
                if (found == null)
                {
                    found = (ResourceBase)Activator.CreateInstance(t);
                    found.name = n;
                }
                return found;
            }
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt32());
            if (t == typeof(List<string>))
                return v.EnumerateArray().Select(x => x.GetString()).ToList();
            if (t == typeof(string))
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            return Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), t, CultureInfo.InvariantCulture);
        }
    }
}
