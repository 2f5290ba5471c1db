// IDE stand-in: the gadgets (windows, popups, labels, buttons, text boxes, images, panels, grids), dialogs and colour helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI.Gadgets
{
    [Flags]
    public enum eWindowFlags { None = 0, OnScreen = 1, Resizable = 2, SystemMemu = 4, Closeable = 8, Static = 16, ModalParent = 32, ZeroCanvas = 64, CloseButton = 128 }

    public enum eWindowCloseReason { Unknown, ByKeyboard, Accepted, ByCloseButton }

    [Flags]
    public enum eScrollPanelFlags { None = 0, Vertical = 1, Horizontal = 2, ScrollBar = 4, ClipContent = 8 }

    public partial class Window : GUIBase, IGadget
    {
        private bool closed;

        public Window() : base("window") { }

        public string LocaliseTitle { get; set; }
        public string Title => LocaliseTitle == null ? null : Language.GetString(LocaliseTitle);
        public string AcceptButtonID { get; set; }
        public eWindowFlags WindowFlags { get; set; }
        public bool Docked { get; internal set; }

        /// <summary>Takes the window off the desktop and destroys it (OnDestroyed fires).</summary>
        public virtual void Close(eWindowCloseReason reason = default)
        {
            if (closed)
                return;
            closed = true;
            WindowManager.Instance.RemoveWindow(this);
            Destroy();
        }

        /// <summary>Puts a gadget into this window.</summary>
        public void AddWindow(GUIBase g) => AddChildGadget(g);

        public virtual void Load(XmlElement node) => LayoutManager.BasicLoad(this, node);

        public virtual void AddLayout(XmlElement node, LayoutInstanceID layout = null) => LayoutManager.BasicAddLayout(this, node, layout, true);

        public virtual XmlElement Save(XmlElement parentNode, XmlDocument document)
        {
            XmlElement node = LayoutManager.SaveGadget(this, parentNode, document);
            LayoutManager.SaveContents(this, node, document);
            return node;
        }

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Title"))
                LocaliseTitle = e.GetAttribute("Title");
        }

        protected override rect ComputeRect(rect slot) => Docked ? slot.Copy() : base.ComputeRect(slot);

        /// <summary>For popups and menus: shows the window with its top left corner at (x, y) on the desktop.</summary>
        protected void ShowAt(float x, float y)
        {
            Left = new GUIAlignmentInput(x, eGUIAlignmentMode.PixelSpace);
            Top = new GUIAlignmentInput(y, eGUIAlignmentMode.PixelSpace);
            WindowManager.Instance.AddWindow(this);
        }

        /// <summary>For popups and menus: at Left/Top on the desktop, sized by the content.</summary>
        protected rect FloatingRect()
        {
            float w = NaturalWidth();
            return new rect(Left?.value ?? 0, Top?.value ?? 0, w, NaturalHeight(w));
        }

        public override string DisplayText => Title;
        public override string State => Docked ? "docked" : null;
    }

    public class PopupWindow : Window
    {
        public PopupWindow() => StyleName = "popup";

        public void ActivateAt(point pos, GUIBase owner, bool b1, bool b2, int desktopId)
        {
            ShowAt(pos.x, pos.y);
            WindowManager.Instance.PanToGadget(this);
        }

        public void DeactivatePopup() => WindowManager.Instance.Hide(this);

        protected override rect ComputeRect(rect slot) => FloatingRect();

        protected override void ArrangeChildren(rect content) => StackChildren(content, false);
        protected override float ContentHeight(float w) => StackHeight(w);
    }

    public class ToolTip : PopupWindow
    {
        public ToolTip() => StyleName = "tooltip";

        public bool ShowAnimation { get; set; }
        public string Caption { get; set; }

        public void ActivateToolTip() => ActivateAt(new point(WindowManager.MouseX + 12, WindowManager.MouseY + 16), null, false, false, 0);

        public void DeactivateToolTip(bool immediate) => DeactivatePopup();

        public override string DisplayText => Caption;
        protected override float ContentWidth() => FontTTF.Default.MeasureWidth(Caption) + 8;
        protected override float ContentHeight(float w) => LineHeight;
        protected override void Render(TimeSpan dt, rect area) => DrawText(Caption, area);
    }

    public class Label : GUIBase
    {
        private string caption;

        public Label() : base("label") { }

        public Label(string text) : this() => caption = text;

        /// <summary>The text; with LocalisationArguments it is a format string ({0}, {1}...) or the key of one in Language.</summary>
        public string Caption { get => caption; set { caption = value; DirtyLayout(); } }
        public string[] LocalisationArguments { get; set; }
        public bool FontBold { get; set; }
        public string FontName { get; set; }
        public string FontStyleName { get; set; }
        public float FontSize { get; set; } = FontTTF.Height;

        public string Text => LocalisationArguments == null ? caption : Language.GetString(caption ?? "", LocalisationArguments);
        private string[] Lines => (Text ?? "").Split('\n');

        public override string DisplayText => Text;

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Caption"))
                Caption = e.GetAttribute("Caption");
        }

        protected override float ContentWidth() => Lines.Max(l => FontTTF.Default.MeasureWidth(l)) + 8;
        protected override float ContentHeight(float w) => Lines.Length * FontTTF.Height + 8;

        protected override void Render(TimeSpan dt, rect area)
        {
            string[] lines = Lines;
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].Length > 0)
                    TextRenderer.DrawOrderedText(lines[i], area.x + 4, area.y + 4 + i * FontTTF.Height, FontTTF.Default, eFontAlign.Left, eFontAlign.Middle, ContentColour);
        }
    }

    public class Button : GUIBase
    {
        public Button() : base("button") { }

        public readonly Events.EventHook<ButtonClick> OnButtonClick = new Events.EventHook<ButtonClick>();

        public string Caption { get; set; }

        public virtual void ClickButton() => OnButtonClick.Fire(h => h());

        protected internal override void Clicked(float x, float y) => ClickButton();

        public override string DisplayText => Caption;

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Caption"))
                Caption = e.GetAttribute("Caption");
        }

        protected override float ContentWidth() => FontTTF.Default.MeasureWidth(DisplayText) + 16;
        protected override float ContentHeight(float w) => LineHeight;
        protected override void Render(TimeSpan dt, rect area) => DrawText(DisplayText, area);
    }

    /// <summary>A button that stays pressed; a click flips Pressed, then fires OnButtonClick.</summary>
    public class ToggleButton : Button
    {
        public bool Pressed { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }

        public override void ClickButton()
        {
            Pressed = !Pressed;
            base.ClickButton();
        }

        public override string DisplayText => Label ?? Caption;
        public override string State => (Pressed ? "pressed" : "released") + (Icon != null ? ", " + Icon : "");

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Label")) Label = e.GetAttribute("Label");
            if (e.HasAttribute("Icon")) Icon = e.GetAttribute("Icon");
            if (e.HasAttribute("Pressed")) Pressed = e.GetAttribute("Pressed") == "true";
        }
    }

    /// <summary>A one-line text box: typed characters edit Text (replacing it after SelectAll); Return commits it (OnInputComplete).</summary>
    public class TextBox : GUIBase
    {
        private bool selected;

        public TextBox() : base("textbox") { }

        public readonly Events.EventHook<Action<string>> OnInputComplete = new Events.EventHook<Action<string>>();

        public string Text { get; set; } = "";

        public void SelectAll() => selected = true;

        public void Type(string s)
        {
            Text = selected ? s : Text + s;
            selected = false;
        }

        public void Commit() => OnInputComplete.Fire(h => h(Text));

        protected override bool KeyPressed(Key key, KeyModifiers mods, uint unicode)
        {
            if (key == Key.RETURN)
            {
                Commit();
                return false;
            }
            if (key == Key.BACKSPACE)
                Text = selected || Text.Length == 0 ? "" : Text.Substring(0, Text.Length - 1);
            else if (unicode >= 32)
                Type(((char)unicode).ToString());
            else
                return false;
            selected = false;
            return true;
        }

        public override string DisplayText => Text;
        public override string State => selected ? "selected" : null;

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Text"))
                Text = e.GetAttribute("Text");
        }

        protected override float ContentWidth() => Math.Max(120, FontTTF.Default.MeasureWidth(Text) + 8);
        protected override float ContentHeight(float w) => LineHeight;
        protected override void Render(TimeSpan dt, rect area) => DrawText(Text, area);
    }

    public class Image : GUIBase
    {
        public Image() : base("image") { }

        public string ImagePath { get; set; }
        public Colour BackgroundColor { get; set; }
        public eGUIAlignmentFlags WidthFlags { get; set; }

        public override string DisplayText => ImagePath == null ? null : System.IO.Path.GetFileName(ImagePath);
        public override string State => BackgroundColor?.ToString();

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Path"))
                ImagePath = e.GetAttribute("Path");
        }

        protected override float ContentWidth() => 16;
        protected override float ContentHeight(float w) => 16;

        protected override void Render(TimeSpan dt, rect area)
        {
            if (BackgroundColor != null)
                Scene.DrawQuad(area.x, area.y, area.w, area.h, BackgroundColor);
            if (ImagePath != null)
                Renderer.Record("image", DisplayText, area.x, area.y, area.w, area.h, null);
        }
    }

    /// <summary>Stacks its children top to bottom, or left to right when Horizontal (or its style name contains "horz").</summary>
    public class StackPanel : GUIBase
    {
        private bool horizontal;

        public StackPanel() : base("stack_panel") { }

        public bool Horizontal { get => horizontal || (StyleName?.Contains("horz") ?? false); set => horizontal = value; }

        /// <summary>Builds the layout's gadgets as children of this panel.</summary>
        public void AddLayout(XmlElement layout, LayoutInstanceID id = null) => LayoutManager.BasicAddLayout(this, layout, id, true);

        public void RemoveStackedGadgets(bool b)
        {
            foreach (GUIBase c in Children.ToList())
                RemoveGadget(c);
        }

        /// <summary>An OnRender handler; the children are drawn by the frame loop itself.</summary>
        public void RenderContent(TimeSpan dt, rect area) { }

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Horizontal"))
                Horizontal = e.GetAttribute("Horizontal") == "true";
        }

        protected override void ArrangeChildren(rect content) => StackChildren(content, Horizontal);
        protected override float ContentWidth() => Horizontal ? Children.Where(c => c.Visible).Sum(c => c.NaturalWidth()) : base.ContentWidth();
        protected override float ContentHeight(float w) => Horizontal ? base.ContentHeight(w) : StackHeight(w);
    }

    /// <summary>Stacks its children top to bottom, scrolled up by VerticalScrollValue.</summary>
    public class ScrollPanel : GUIBase
    {
        public ScrollPanel() : base("scroll_panel") { }

        public float VerticalScrollValue { get; set; }
        public float VerticalPageSize => Layout.AbsoluteContentRect.h;
        public eScrollPanelFlags ScrollPanelFlags { get; set; }

        protected override void ArrangeChildren(rect content) => StackChildren(content, false, VerticalScrollValue);
        protected override float ContentHeight(float w) => StackHeight(w);
    }

    public class TableListBox : ScrollPanel
    {
        /// <summary>A double-click on the list goes to the row under the mouse.</summary>
        public TableListBox()
        {
            OnMouseLeftDoubleClick.DoEveryTime((x, y, b) => Children.FirstOrDefault(r =>
                r.AbsoluteContentRect.y - AbsoluteContentRect.y <= y && y < r.AbsoluteContentRect.y - AbsoluteContentRect.y + r.AbsoluteContentRect.h)
                ?.OnMouseLeftDoubleClick.Fire(h => h(x, y, b)));
        }

        /// <summary>Adds a row (a one-row Grid with these columns and cells) and returns it.</summary>
        public GUIBase AddRow(GUIBase[] cells, GridLayout[] columns)
        {
            var row = new Grid();
            for (int i = 0; i < columns.Length; i++)
                row.InsertColumn(i, columns[i]);
            for (int i = 0; i < cells.Length; i++)
                row.AddGadget(cells[i], 0, i, 1, 1);
            AddChildGadget(row);
            return row;
        }
    }

    /// <summary>A grid cell: holds the gadgets placed at one column and row; Left is the column's offset in the grid.</summary>
    public class GridCell : GUIBase
    {
        internal int Column, Row, ColumnSpan = 1;

        protected override rect ComputeRect(rect slot) => slot.Copy();

        public override string Describe() => $"Cell {Column},{Row}";
    }

    /// <summary>Columns and rows sized in pixels, by weight (sharing what is left) or automatically (by content).</summary>
    public class Grid : GUIBase
    {
        private readonly List<GridLayout> columns = new List<GridLayout>();
        private readonly List<GridLayout> rows = new List<GridLayout>();

        public Grid() : base("grid") { }

        public int NumRows => rows.Count;

        private IEnumerable<GridCell> Cells => Children.OfType<GridCell>();

        public void InsertColumn(int index, GridLayout layout)
        {
            columns.Insert(index, layout);
            foreach (GridCell c in Cells.Where(c => c.Column >= index))
                c.Column++;
            DirtyLayout();
        }

        public void InsertRow(int index, GridLayout layout)
        {
            rows.Insert(index, layout);
            foreach (GridCell c in Cells.Where(c => c.Row >= index))
                c.Row++;
            DirtyLayout();
        }

        public void RemoveRow(int index)
        {
            foreach (GridCell c in Cells.ToList())
            {
                if (c.Row == index)
                    c.Destroy();
                else if (c.Row > index)
                    c.Row--;
            }
            rows.RemoveAt(index);
            DirtyLayout();
        }

        public void AddGadget(GUIBase g, int row, int col, int rowSpan, int colSpan)
        {
            var cell = (GridCell)this[col, row];
            cell.ColumnSpan = Math.Max(1, colSpan);
            cell.AddGadget(g);
        }

        /// <summary>The cell at a column and row (made, with its row and column, when missing).</summary>
        public GUIBase this[int col, int row]
        {
            get
            {
                GridCell cell = Cells.FirstOrDefault(c => c.Column == col && c.Row == row);
                if (cell == null)
                {
                    while (rows.Count <= row)
                        rows.Add(new GridLayout(0, eGridLayoutMode.Auto));
                    while (columns.Count <= col)
                        columns.Add(new GridLayout(1, eGridLayoutMode.Weight));
                    cell = new GridCell { Column = col, Row = row };
                    AddChildGadget(cell);
                    cell.Left = new GUIAlignmentInput(Offsets(ColumnWidths(Layout.AbsoluteContentRect.w))[col], eGUIAlignmentMode.PixelSpace);
                }
                return cell;
            }
        }

        protected internal override void ReadLayout(XmlElement e)
        {
            base.ReadLayout(e);
            if (e.HasAttribute("Columns"))
                foreach (string s in e.GetAttribute("Columns").Split(','))
                    columns.Add(GridLayout.Parse(s));
            if (e.HasAttribute("Rows"))
                foreach (string s in e.GetAttribute("Rows").Split(','))
                    rows.Add(GridLayout.Parse(s));
        }

        private float[] ColumnWidths(float total)
        {
            var ws = new float[columns.Count];
            float weights = columns.Where(c => c.mode == eGridLayoutMode.Weight).Sum(c => c.size);
            for (int i = 0; i < ws.Length; i++)
                ws[i] = columns[i].mode == eGridLayoutMode.PixelSpace ? columns[i].size
                    : columns[i].mode == eGridLayoutMode.Auto ? Cells.Where(c => c.Column == i).Select(c => c.NaturalWidth()).DefaultIfEmpty(0).Max() : 0;
            float rest = Math.Max(0, total - ws.Sum());
            for (int i = 0; i < ws.Length; i++)
                if (columns[i].mode == eGridLayoutMode.Weight)
                    ws[i] = rest * columns[i].size / weights;
            return ws;
        }

        private float[] RowHeights(float[] colWidths) =>
            rows.Select((r, i) => r.mode == eGridLayoutMode.PixelSpace ? r.size
                : Cells.Where(c => c.Row == i).Select(c => c.OuterHeight(colWidths.ElementAtOrDefault(c.Column))).DefaultIfEmpty(0).Max()).ToArray();

        private static float[] Offsets(float[] sizes)
        {
            var o = new float[sizes.Length + 1];
            for (int i = 0; i < sizes.Length; i++)
                o[i + 1] = o[i] + sizes[i];
            return o;
        }

        protected override void ArrangeChildren(rect content)
        {
            float[] ws = ColumnWidths(content.w), xs = Offsets(ws), ys = Offsets(RowHeights(ws));
            foreach (GridCell c in Cells.ToList())
            {
                if (c.Column >= ws.Length || c.Row >= rows.Count)
                    continue;
                if (c.Left?.value != xs[c.Column])
                    c.Left = new GUIAlignmentInput(xs[c.Column], eGUIAlignmentMode.PixelSpace);
                int end = Math.Min(ws.Length, c.Column + c.ColumnSpan);
                c.Arrange(new rect(content.x + xs[c.Column], content.y + ys[c.Row], xs[end] - xs[c.Column], ys[c.Row + 1] - ys[c.Row]));
            }
        }

        protected override float ContentWidth() => ColumnWidths(0).Sum();
        protected override float ContentHeight(float w) => RowHeights(ColumnWidths(w)).Sum();
    }

    /// <summary>The workspace's panel; its windows are its child windows.</summary>
    public class WorkspaceTabPanel : GUIBase
    {
        public WorkspaceTabPanel() : base("workspace") { }

        public IReadOnlyList<Window> ChildWindows => Children.OfType<Window>().ToList();
    }

    public partial class TabItem : GUIBase { }

    /// <summary>Warnings shown to the user; each is recorded as "title: text" in Shown.</summary>
    public static class MessageDialog
    {
        public static readonly List<string> Shown = new List<string>();

        public static void ShowWarning(string titleKey, string contentKey) => ShowUnlocalisedWarning(Language.GetString(titleKey), Language.GetString(contentKey));

        public static void ShowUnlocalisedWarning(string title, string text)
        {
            lock (Shown)
                Shown.Add(title + ": " + text);
        }
    }

    /// <summary>Hue in degrees, saturation and value from 0 to 100.</summary>
    public struct HSV
    {
        public float hue, saturation, value;
    }

    public static class ColourHelper
    {
        /// <summary>r, g, b from 0 to 1.</summary>
        public static HSV RgbToHsv(float r, float g, float b)
        {
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
            float h = d == 0 ? 0 : max == r ? 60 * ((g - b) / d % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
            return new HSV { hue = h < 0 ? h + 360 : h, saturation = max == 0 ? 0 : d / max * 100, value = max * 100 };
        }

        /// <summary>h in degrees, s and v from 0 to 1.</summary>
        public static Colour HsvToRgb(float h, float s, float v)
        {
            h = (h % 360 + 360) % 360;
            float c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
            (float r, float g, float b) = h < 60 ? (c, x, 0f) : h < 120 ? (x, c, 0f) : h < 180 ? (0f, c, x) : h < 240 ? (0f, x, c) : h < 300 ? (x, 0f, c) : (c, 0f, x);
            return new Colour(r + m, g + m, b + m);
        }
    }
}
