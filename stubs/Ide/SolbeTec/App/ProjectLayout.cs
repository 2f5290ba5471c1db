// IDE stand-in: the project layout, whose registered windows are saved when the project closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SolbeTec.GUI;

namespace SolbeTec.App
{
    /// <summary>
    /// Windows registered under a name (the module's trigger). The host saves them (SaveAll) before closing the project
    /// and hands each node back in ModulePackage.Params when the module of that name is created again.
    /// </summary>
    public static class ProjectLayout
    {
        private static readonly Dictionary<string, (GUIBase Window, Action<XmlDocument, XmlElement> Save)> entries =
            new Dictionary<string, (GUIBase, Action<XmlDocument, XmlElement>)>();

        public static void RegisterForSave(GUIBase w, object module, Action<XmlDocument, XmlElement> save, string name)
        {
            lock (entries)
                entries[name] = (w, save);
            w.OnDestroyed.DoOnce(_ =>
            {
                lock (entries)
                    if (entries.TryGetValue(name, out var e) && e.Window == w)
                        entries.Remove(name);
            });
        }

        public static IReadOnlyList<string> Names
        {
            get
            {
                lock (entries)
                    return entries.Keys.ToList();
            }
        }

        /// <summary>The saved layout of the window registered under name: &lt;Layout Name="name"&gt;...&lt;/Layout&gt;, or null.</summary>
        public static XmlNode Save(string name)
        {
            Action<XmlDocument, XmlElement> save;
            lock (entries)
            {
                if (!entries.TryGetValue(name, out var e))
                    return null;
                save = e.Save;
            }
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Layout");
            root.SetAttribute("Name", name);
            doc.AppendChild(root);
            save(doc, root);
            return root;
        }

        public static Dictionary<string, XmlNode> SaveAll() => Names.ToDictionary(n => n, Save);
    }
}
