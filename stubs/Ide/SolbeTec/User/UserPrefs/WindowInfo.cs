// IDE stand-in: a window's saved place (position, size, dock) in a layout record.
using System.Globalization;
using System.Xml;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec.User.UserPrefs
{
    /// <summary>Saves as &lt;tag Left Top Width Height Docked DockTab/&gt;; loading fills left, top, width and height.</summary>
    public class WindowInfo
    {
        private readonly GUIBase window;
        private readonly string tag;

        public GUIAlignmentInput left, top, width, height;

        public WindowInfo(GUIBase w, string tag)
        {
            window = w;
            this.tag = tag;
        }

        public WindowInfo(string tag) => this.tag = tag;

        public void SaveLayout(XmlDocument d, XmlElement parent)
        {
            XmlElement e = d.CreateElement(tag);
            if (window != null)
            {
                var r = window.AbsoluteContentRect;
                e.SetAttribute("Left", (window.Left?.value ?? r.x).ToString(CultureInfo.InvariantCulture));
                e.SetAttribute("Top", (window.Top?.value ?? r.y).ToString(CultureInfo.InvariantCulture));
                e.SetAttribute("Width", (window.Width?.value ?? r.w).ToString(CultureInfo.InvariantCulture));
                e.SetAttribute("Height", (window.Height?.value ?? r.h).ToString(CultureInfo.InvariantCulture));
                if (window is Window w && w.Docked)
                {
                    e.SetAttribute("Docked", "true");
                    e.SetAttribute("DockTab", WindowManager.Instance.DockTabOf(w)?.Name ?? "");
                }
            }
            parent.AppendChild(e);
        }

        /// <summary>The record for this tag in n (n itself or below), or null when there is none.</summary>
        public XmlNode LoadLayout(XmlNode n)
        {
            if (!((n.Name == tag ? n : n.SelectSingleNode(".//" + tag)) is XmlElement e))
                return null;
            left = GUIAlignmentInput.Parse(e.GetAttribute("Left"));
            top = GUIAlignmentInput.Parse(e.GetAttribute("Top"));
            width = GUIAlignmentInput.Parse(e.GetAttribute("Width"));
            height = GUIAlignmentInput.Parse(e.GetAttribute("Height"));
            return e;
        }
    }
}
