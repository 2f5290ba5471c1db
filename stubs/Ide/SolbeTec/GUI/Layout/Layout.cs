// IDE stand-in: layout files (Layouts/<Name>.xml, element = gadget type) and the alignment / grid size values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI.Layout
{
    public enum eGUIAlignmentMode { eGUIAlignemntMode_Pixels, Absolute, PixelSpace, RelativeSize, DPIPixels }

    [Flags]
    public enum eGUIAlignmentFlags { None = 0, MaintainAspectRatio = 1 }

    public enum eGridLayoutMode { PixelSpace, Weight, Auto }

    /// <summary>A position or size: pixels, or a percentage of the parent (RelativeSize).</summary>
    public class GUIAlignmentInput
    {
        public float value;
        public eGUIAlignmentMode mode;
        public bool flag;

        public GUIAlignmentInput(float value, eGUIAlignmentMode mode, bool flag = false)
        {
            this.value = value;
            this.mode = mode;
            this.flag = flag;
        }

        /// <summary>"120" is pixels, "50%" is relative; null or "" gives null.</summary>
        public static GUIAlignmentInput Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            bool rel = s.EndsWith("%");
            return new GUIAlignmentInput(float.Parse(s.TrimEnd('%'), CultureInfo.InvariantCulture), rel ? eGUIAlignmentMode.RelativeSize : eGUIAlignmentMode.PixelSpace);
        }

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture) + (mode == eGUIAlignmentMode.RelativeSize ? "%" : "");
    }

    /// <summary>The size of a grid row or column.</summary>
    public class GridLayout
    {
        public float size;
        public eGridLayoutMode mode;

        public GridLayout(float size, eGridLayoutMode mode)
        {
            this.size = size;
            this.mode = mode;
        }

        /// <summary>"32" pixels, "auto", "*" or "2*" weight.</summary>
        public static GridLayout Parse(string spec)
        {
            spec = spec.Trim();
            if (spec.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return new GridLayout(0, eGridLayoutMode.Auto);
            if (spec.EndsWith("*"))
                return new GridLayout(spec.Length == 1 ? 1 : float.Parse(spec.TrimEnd('*'), CultureInfo.InvariantCulture), eGridLayoutMode.Weight);
            return new GridLayout(float.Parse(spec, CultureInfo.InvariantCulture), eGridLayoutMode.PixelSpace);
        }
    }

    /// <summary>A gadget's laid-out area (absolute), adjustable by the gadget in OnLayoutUpdate.</summary>
    public class GUILayout
    {
        internal rect content = new rect();

        internal GUILayout() { }

        public static float DPIPixelToScreenConversion => 1;

        public rect AbsoluteContentRect => content;

        public static float CalculateValue(GUIAlignmentInput input, float parentSize, float b, float scale) =>
            input.mode == eGUIAlignmentMode.RelativeSize ? parentSize * input.value / 100 : input.value * scale;

        public void AdjustAreaDimensions(float dw, float dh)
        {
            content.w += dw;
            content.h += dh;
        }

        public void AdjustAreaPositions(float dx, float dy)
        {
            content.x += dx;
            content.y += dy;
        }

        /// <summary>Positions relative to the mouse input area are already relative to the content origin.</summary>
        public void ConvertRelativePositionToGadgetOrigin(int x, int y, out float rx, out float ry)
        {
            rx = x;
            ry = y;
        }

        /// <summary>A sub-area of the gadget relative to its content; gadgets here have one area, the whole content.</summary>
        public rect GetRelativeAreaRect(int areaIndex) => new rect(0, 0, content.w, content.h);
    }

    public class LayoutInstanceID
    {
        public LayoutInstanceID(string name, XmlElement root)
        {
            Name = name;
            Root = root;
        }

        public string Name { get; }
        public XmlElement Root { get; }
    }

    public interface IGadget
    {
        void Load(XmlElement node);
        void AddLayout(XmlElement node, LayoutInstanceID layout);
        XmlElement Save(XmlElement parentNode, XmlDocument document);
    }

    /// <summary>
    /// Reads Layouts/&lt;Name&gt;.xml. The root element's attributes apply to the gadget the layout is added to; each child
    /// element creates a gadget of the type it names (Window, StackPanel, ScrollPanel, Grid, Label, Button, ToggleButton,
    /// TextBox, Image, ...) with attributes Name, Style, Caption, Text, Title, Left/Top/Right/Width/Height (pixels or "n%"),
    /// Columns (Grid, e.g. "32,80,*,auto"), Row/Column (in a Grid), Horizontal (StackPanel), Pressed, Icon, Path.
    /// </summary>
    public static class LayoutManager
    {
        public static string LayoutDirectory = Path.Combine(AppContext.BaseDirectory, "Layouts");

        private static readonly Dictionary<string, LayoutInstanceID> cache = new Dictionary<string, LayoutInstanceID>();
        private static Dictionary<string, Type> gadgetTypes;

        public static LayoutInstanceID RetrieveLayoutID(string name)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(name, out LayoutInstanceID id))
                {
                    string file = Path.Combine(LayoutDirectory, name + ".xml");
                    XmlElement root = null;
                    if (File.Exists(file))
                    {
                        var doc = new XmlDocument();
                        doc.Load(file);
                        root = doc.DocumentElement;
                    }
                    cache[name] = id = new LayoutInstanceID(name, root);
                }
                return id;
            }
        }

        /// <summary>The layout's root element, null when the layout file is missing.</summary>
        public static XmlElement RetrieveLayout(LayoutInstanceID id) => id?.Root;

        /// <summary>Applies the layout to gadget and builds its children now.</summary>
        public static void AddLayout(IGadget gadget, LayoutInstanceID id)
        {
            XmlElement root = id?.Root ?? throw new InvalidOperationException("Layout file not found: " + Path.Combine(LayoutDirectory, id?.Name + ".xml"));
            gadget.Load(root);
            gadget.AddLayout(root, id);
        }

        /// <summary>Creates the layout's root gadget with its children (WindowManager.CreateLayout).</summary>
        public static IList<GUIBase> CreateLayout(string name)
        {
            LayoutInstanceID id = RetrieveLayoutID(name);
            if (id.Root == null)
                throw new InvalidOperationException("Layout file not found: " + Path.Combine(LayoutDirectory, name + ".xml"));
            return new List<GUIBase> { Create(id.Root, id) };
        }

        public static void BasicLoad<T>(T gadget, XmlElement node) where T : GUIBase => gadget.ReadLayout(node);

        public static void BasicAddLayout<T>(T gadget, XmlElement node, LayoutInstanceID layout, bool b) where T : GUIBase
        {
            foreach (XmlElement e in node.ChildNodes.OfType<XmlElement>())
            {
                GUIBase child = Create(e, layout);
                if (gadget is Grid grid)
                    grid.AddGadget(child, Int(e, "Row"), Int(e, "Column"), 1, 1);
                else
                    gadget.AddChildGadget(child);
            }
            gadget.LayoutCreated();
        }

        private static int Int(XmlElement e, string attr) => e.HasAttribute(attr) ? int.Parse(e.GetAttribute(attr)) : 0;

        private static GUIBase Create(XmlElement e, LayoutInstanceID layout)
        {
            lock (cache)
                gadgetTypes ??= typeof(GUIBase).Assembly.GetTypes()
                    .Where(t => typeof(GUIBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            if (!gadgetTypes.TryGetValue(e.Name, out Type type))
                throw new InvalidOperationException($"Unknown gadget type '{e.Name}' in layout {layout?.Name}");
            var g = (GUIBase)Activator.CreateInstance(type);
            if (g is IGadget ig)
            {
                ig.Load(e);
                ig.AddLayout(e, layout);
            }
            else
            {
                BasicLoad(g, e);
                BasicAddLayout(g, e, layout, true);
            }
            return g;
        }

        /// <summary>Writes the gadget as an element (type name, Name, position and size) under parentNode.</summary>
        public static XmlElement SaveGadget(GUIBase g, XmlElement parentNode, XmlDocument doc)
        {
            XmlElement e = doc.CreateElement(g.GetType().Name);
            if (g.Name != null) e.SetAttribute("Name", g.Name);
            if (g.Left != null) e.SetAttribute("Left", g.Left.ToString());
            if (g.Top != null) e.SetAttribute("Top", g.Top.ToString());
            if (g.Width != null) e.SetAttribute("Width", g.Width.ToString());
            if (g.Height != null) e.SetAttribute("Height", g.Height.ToString());
            parentNode?.AppendChild(e);
            return e;
        }

        public static void SaveContents(GUIBase g, XmlElement node, XmlDocument doc)
        {
            foreach (GUIBase c in g.Children.ToList())
            {
                if (c is IGadget ig)
                    ig.Save(node, doc);
                else
                    SaveContents(c, SaveGadget(c, node, doc), doc);
            }
        }
    }
}
