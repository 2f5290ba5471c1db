// IDE stand-in: the base of every gadget (tree, hooks, plain layout, rendering into the draw log) and the GUI delegates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Events;
using SolbeTec.Graphics;
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI
{
    [Flags]
    public enum eMouseButtons { None = 0, Left = 1, MOUSE_BUTTON_LEFT = Left, Right = 2, Middle = 4 }

    public delegate void ButtonClick();

    /// <summary>Returns true when the key was handled.</summary>
    public delegate bool KeyDownCallback(Key key, uint scanCode, KeyModifiers mods, bool repeat);

    public delegate void PostLayoutEvent();

    public delegate void PreProcessEvent(TimeSpan delta);

    /// <summary>
    /// A gadget: a node of the gadget tree with hooks. Layout is plain: a child fills its parent's content area
    /// (StackPanel / ScrollPanel stack their children, Grid places them in cells), moved and sized by Left/Top/Right/Width/Height.
    /// </summary>
    public partial class GUIBase
    {
        /// <summary>Height of one line of text (label, button, text box, menu entry).</summary>
        public const float LineHeight = 24;

        private readonly List<GUIBase> children = new List<GUIBase>();
        private bool addedAsGadget;
        private bool layoutDirty = true;
        private rect computed;
        private GUIAlignmentInput left, top, right, width, height, marginTop;
        internal bool shown;

        protected GUIBase() : this(null) { }

        protected GUIBase(string styleClass)
        {
            StyleName = styleClass;
        }

        public readonly EventHook<Action<bool, rect, rect>> OnLayoutUpdate = new EventHook<Action<bool, rect, rect>>();
        public readonly EventHook<Action<TimeSpan, rect>> OnRender = new EventHook<Action<TimeSpan, rect>>();
        public readonly EventHook<Action<float, float, eMouseButtons>> OnMouseLeftDoubleClick = new EventHook<Action<float, float, eMouseButtons>>();
        public readonly EventHook<Action<float, float, eMouseButtons>> OnMouseDown = new EventHook<Action<float, float, eMouseButtons>>();
        public readonly EventHook<Action<float, float, eMouseButtons>> OnMouseOver = new EventHook<Action<float, float, eMouseButtons>>();
        public readonly EventHook<Action<float, float, eMouseButtons>> OnMouseMove = new EventHook<Action<float, float, eMouseButtons>>();
        public readonly EventHook<Action<float, float, eMouseButtons>> OnLeave = new EventHook<Action<float, float, eMouseButtons>>();
        public readonly EventHook<KeyDownCallback> OnKeyDown = new EventHook<KeyDownCallback>();
        public readonly EventHook<Action<GUIBase>> OnSetParent = new EventHook<Action<GUIBase>>();
        public readonly EventHook<Action<GUIBase>> OnDestroyed = new EventHook<Action<GUIBase>>();

        public string Name { get; set; }
        public string StyleName { get; set; }
        public GUIBase parent { get; private set; }
        public bool Visible { get; set; } = true;
        public bool HandleMouseEvents { get; set; } = true;
        public bool IsMouseOver { get; private set; }
        public Colour MarginColour { get; set; } = new Colour(37, 37, 38);
        public Colour ContentColour { get; set; } = Colour.White;
        public GUIAlignmentInput[] Margin { get; set; }
        public GUILayout Layout { get; } = new GUILayout();

        public rect AbsoluteContentRect => Layout.AbsoluteContentRect;
        public rect AbsoluteMouseInputRect => Layout.AbsoluteContentRect;
        public rect RelativeContentRect => new rect(0, 0, Layout.AbsoluteContentRect.w, Layout.AbsoluteContentRect.h);

        public GUIAlignmentInput Left { get => left; set { left = value; DirtyLayout(); } }
        public GUIAlignmentInput Top { get => top; set { top = value; DirtyLayout(); } }
        public GUIAlignmentInput Right { get => right; set { right = value; DirtyLayout(); } }
        public GUIAlignmentInput Width { get => width; set { width = value; DirtyLayout(); } }
        public GUIAlignmentInput Height { get => height; set { height = value; DirtyLayout(); } }
        public GUIAlignmentInput MarginTop { get => marginTop; set { marginTop = value; DirtyLayout(); } }

        /// <summary>Children added with AddGadget.</summary>
        public IEnumerable<GUIBase> Gadgets => children.Where(c => c.addedAsGadget).ToList();

        /// <summary>Children added with AddChildGadget (and those built from a layout).</summary>
        public IEnumerable<GUIBase> ChildGadgets => children.Where(c => !c.addedAsGadget).ToList();

        /// <summary>All children in order.</summary>
        public IReadOnlyList<GUIBase> Children => children;

        public GUIBase Root
        {
            get
            {
                GUIBase g = this;
                while (g.parent != null)
                    g = g.parent;
                return g;
            }
        }

        /// <summary>True when this is ancestor or a descendant of it.</summary>
        public bool IsChildOf(GUIBase ancestor)
        {
            for (GUIBase g = this; g != null; g = g.parent)
                if (g == ancestor)
                    return true;
            return false;
        }

        public void DirtyLayout() => layoutDirty = true;

        public virtual void LayoutCreated() => DirtyLayout();

        /// <summary>The first descendant with this name and type (the whole subtree is searched either way).</summary>
        public T FindGadget<T>(string name, bool recursive = false) where T : GUIBase
        {
            foreach (GUIBase c in children.ToList())
            {
                if (c.Name == name && c is T t)
                    return t;
                T found = c.FindGadget<T>(name, true);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Adds child at index (0 = first, -1 = last); a child of another gadget is moved here.</summary>
        public void AddChildGadget(GUIBase child, int index = -1) => Attach(child, index, false);

        public void AddGadget(GUIBase child) => Attach(child, -1, true);

        private void Attach(GUIBase child, int index, bool asGadget)
        {
            child.parent?.children.Remove(child);
            child.addedAsGadget = asGadget;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            child.parent = this;
            child.DirtyLayout();
            DirtyLayout();
            child.OnSetParent.Fire(h => h(this));
        }

        public void RemoveGadget(GUIBase child)
        {
            if (!children.Remove(child))
                return;
            child.parent = null;
            DirtyLayout();
            child.OnSetParent.Fire(h => h(null));
        }

        public void RemoveFromParent() => parent?.RemoveGadget(this);

        /// <summary>Detaches this gadget, then destroys its children (each detached in turn), then fires OnDestroyed.</summary>
        public void Destroy()
        {
            RemoveFromParent();
            foreach (GUIBase c in children.ToList())
                c.Destroy();
            OnDestroyed.Fire(h => h(this));
        }

        public virtual void MouseEnter(float x, float y) => IsMouseOver = true;

        public virtual void MouseLeave(float x, float y)
        {
            IsMouseOver = false;
            OnLeave.Fire(h => h(x, y, eMouseButtons.None));
        }

        /// <summary>Calls fn on this gadget and, while it returns true, on the descendants.</summary>
        public void TraverseGadgets(Func<GUIBase, bool> fn, bool recursive)
        {
            if (!fn(this))
                return;
            foreach (GUIBase c in children.ToList())
                c.TraverseGadgets(fn, recursive);
        }

        #region Layout

        /// <summary>Reads the layout attributes this gadget knows (Name, Style, Left, Top, Right, Width, Height, Visible).</summary>
        protected internal virtual void ReadLayout(XmlElement e)
        {
            if (e.HasAttribute("Name")) Name = e.GetAttribute("Name");
            if (e.HasAttribute("Style")) StyleName = e.GetAttribute("Style");
            if (e.HasAttribute("Visible")) Visible = e.GetAttribute("Visible") == "true";
            Left = GUIAlignmentInput.Parse(e.GetAttribute("Left")) ?? Left;
            Top = GUIAlignmentInput.Parse(e.GetAttribute("Top")) ?? Top;
            Right = GUIAlignmentInput.Parse(e.GetAttribute("Right")) ?? Right;
            Width = GUIAlignmentInput.Parse(e.GetAttribute("Width")) ?? Width;
            Height = GUIAlignmentInput.Parse(e.GetAttribute("Height")) ?? Height;
        }

        protected static float Resolve(GUIAlignmentInput a, float parentSize) => GUILayout.CalculateValue(a, parentSize, 0, 1);

        protected bool HasFixed(GUIAlignmentInput a) => a != null && a.mode != eGUIAlignmentMode.RelativeSize;

        /// <summary>The width this gadget wants: its content's, at least its Width (a pixel size is a minimum).</summary>
        public float NaturalWidth() => HasFixed(width) ? Math.Max(width.value, ContentWidth()) : ContentWidth();

        /// <summary>The height this gadget wants: its content's, at least its Height.</summary>
        public float NaturalHeight(float w) => HasFixed(height) ? Math.Max(height.value, ContentHeight(w)) : ContentHeight(w);

        /// <summary>By default the widest child.</summary>
        protected virtual float ContentWidth() => children.Where(c => c.Visible).Select(c => c.NaturalWidth()).DefaultIfEmpty(0).Max();

        /// <summary>By default the tallest child.</summary>
        protected virtual float ContentHeight(float w) => children.Where(c => c.Visible).Select(c => c.OuterHeight(w)).DefaultIfEmpty(0).Max();

        protected float StackHeight(float w) => children.Where(c => c.Visible).Sum(c => c.OuterHeight(w));

        internal float OuterHeight(float w) => NaturalHeight(w) + (marginTop?.value ?? 0);

        /// <summary>The area of this gadget inside the area its parent gives it.</summary>
        protected virtual rect ComputeRect(rect slot)
        {
            float w = width == null ? slot.w - (left?.value ?? 0) - (right?.value ?? 0) : HasFixed(width) ? NaturalWidth() : Resolve(width, slot.w);
            float h = height == null ? slot.h - (top?.value ?? 0) - (marginTop?.value ?? 0) : HasFixed(height) ? NaturalHeight(w) : Resolve(height, slot.h);
            float x = left != null ? slot.x + left.value : right != null ? slot.right - right.value - w : slot.x;
            return new rect(x, slot.y + (top?.value ?? 0) + (marginTop?.value ?? 0), w, h);
        }

        /// <summary>Lays this gadget out in slot; OnLayoutUpdate fires when it was dirty or moved.</summary>
        internal void Arrange(rect slot)
        {
            rect r = ComputeRect(slot);
            if (layoutDirty || !r.SameAs(computed))
            {
                computed = r;
                layoutDirty = false;
                Layout.content = r.Copy();
                OnLayoutUpdate.Fire(h => h(true, r.Copy(), slot.Copy()));
            }
            ArrangeChildren(Layout.AbsoluteContentRect);
        }

        /// <summary>By default every child fills the content area.</summary>
        protected virtual void ArrangeChildren(rect content)
        {
            foreach (GUIBase c in children.ToList())
                if (c.Visible)
                    c.Arrange(content);
        }

        /// <summary>Stacks the visible children top to bottom (or left to right), starting offset pixels early (scrolling).</summary>
        protected void StackChildren(rect content, bool horizontal, float offset = 0)
        {
            float pos = (horizontal ? content.x : content.y) - offset;
            foreach (GUIBase c in children.ToList())
            {
                if (!c.Visible)
                    continue;
                if (horizontal)
                {
                    float w = c.NaturalWidth();
                    c.Arrange(new rect(pos, content.y, w, content.h));
                    pos += w;
                }
                else
                {
                    float h = c.OuterHeight(content.w);
                    c.Arrange(new rect(content.x, pos, content.w, h));
                    pos += h;
                }
            }
        }

        #endregion

        #region Rendering, input and printing

        internal void RenderTree(TimeSpan dt)
        {
            if (!Visible)
                return;
            Renderer.Current = this;
            rect area = Layout.AbsoluteContentRect.Copy();
            Render(dt, area);
            OnRender.Fire(h => h(dt, area));
            foreach (GUIBase c in children.ToList())
                c.RenderTree(dt);
        }

        /// <summary>Draws this gadget's own look (text of labels, buttons...) before OnRender fires.</summary>
        protected virtual void Render(TimeSpan dt, rect area) { }

        protected void DrawText(string text, rect area)
        {
            if (!string.IsNullOrEmpty(text))
                TextRenderer.DrawOrderedText(text, area.x + 4, area.y + 4, FontTTF.Default, eFontAlign.Left, eFontAlign.Middle, ContentColour);
        }

        /// <summary>Fires OnKeyDown, then the gadget's own key handling; true when handled.</summary>
        internal bool HandleKeyDown(Key key, KeyModifiers mods, uint unicode)
        {
            bool handled = false;
            OnKeyDown.Fire(h => handled |= h(key, (uint)key, mods, false));
            return handled || KeyPressed(key, mods, unicode);
        }

        protected virtual bool KeyPressed(Key key, KeyModifiers mods, uint unicode) => false;

        /// <summary>A left click (after OnMouseDown fired).</summary>
        protected internal virtual void Clicked(float x, float y) { }

        /// <summary>The text the gadget shows (caption, label, text), for printing.</summary>
        public virtual string DisplayText => null;

        /// <summary>State words for printing, such as "pressed".</summary>
        public virtual string State => null;

        /// <summary>One line: type, name, shown text and state.</summary>
        public virtual string Describe() =>
            GetType().Name + (Name != null ? " " + Name : "") + (DisplayText != null ? " \"" + DisplayText + "\"" : "")
            + (State != null ? " [" + State + "]" : "") + (Visible ? "" : " [hidden]");

        #endregion
    }
}
