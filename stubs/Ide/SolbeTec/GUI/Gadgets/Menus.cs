// IDE stand-in: context menus (entries, submenus, separators) and the desktop's menu bar.
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Events;
using SolbeTec.Graphics;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : GUIBase
    {
        public MenuEntry() : base("menu_entry") { }

        public string Label { get; set; }
        public string LocalisedLabel { set => Label = Language.GetString(value); }
        public string Icon { get; set; }
        public Hotkey Hotkey { get; set; }
        public Action Action { get; set; }

        /// <summary>Closes the whole menu, then runs the entry's action.</summary>
        public virtual void ClickButton()
        {
            (parent as ContextMenu)?.RootMenu.Close();
            Action?.Invoke();
        }

        protected internal override void Clicked(float x, float y) => ClickButton();

        public override string DisplayText => Label;
        public override string State => IsMouseOver ? "hover" : null;

        protected override float ContentWidth() => FontTTF.Default.MeasureWidth(Label) + 32;
        protected override float ContentHeight(float w) => LineHeight;

        protected override void Render(TimeSpan dt, rect area)
        {
            if (IsMouseOver)
                Scene.DrawQuad(area.x, area.y, area.w, area.h, Colour.DarkBlue);
            DrawText(Label, area);
        }
    }

    /// <summary>An entry that opens its SubMenu when clicked.</summary>
    public class SubMenuEntry : MenuEntry
    {
        public ContextMenu SubMenu { get; internal set; }

        public override void ClickButton()
        {
            if (parent is ContextMenu menu)
                menu.ActiveSubMenuEntry = this;
        }

        public override string DisplayText => Label + " >";
    }

    public class MenuSeparator : GUIBase
    {
        public MenuSeparator() : base("separator") { }

        protected override float ContentHeight(float w) => 8;
        public override string Describe() => "----";
    }

    public class MenuBar : GUIBase
    {
        public MenuBar() : base("menu_bar") { }
    }

    /// <summary>A popup menu: entries and separators stacked in order; a submenu opens beside its entry and takes the focus.</summary>
    public class ContextMenu : Window
    {
        private SubMenuEntry activeSub;
        private ContextMenu ownerMenu;

        public ContextMenu() => StyleName = "context_menu";

        public readonly EventHook<Action<bool>> OnActiveStateChange = new EventHook<Action<bool>>();

        /// <summary>Where the focus goes back to (and the parent menu of a submenu).</summary>
        public GUIBase FocusParent { get; set; }

        public IEnumerable<GUIBase> Entries => Children.ToList();

        /// <summary>The menu this one is a submenu of, up to the top.</summary>
        public ContextMenu RootMenu => ownerMenu?.RootMenu ?? this;

        public SubMenuEntry ActiveSubMenuEntry
        {
            get => activeSub;
            set
            {
                if (activeSub != null && activeSub != value)
                {
                    SubMenuEntry old = activeSub;
                    activeSub = null;
                    old.SubMenu?.Close();
                }
                activeSub = value;
                value?.SubMenu?.Open(AbsoluteContentRect.right, value.AbsoluteContentRect.y);
            }
        }

        protected void InitialiseSubMenuEntry(SubMenuEntry entry, string icon, ContextMenu subMenu)
        {
            entry.Name ??= entry.Label;
            entry.Icon = icon;
            entry.SubMenu = subMenu;
            subMenu.ownerMenu = this;
            AddChildGadget(entry);
        }

        public void AddEntry(string label, Action action) => AddEntry(label, null, null, action);

        public void AddEntry(string label, string icon, Hotkey hotkey, Action action) =>
            AddChildGadget(new MenuEntry { Name = label, Label = label, Icon = icon, Hotkey = hotkey, Action = action });

        public ContextMenu AddSubMenu(string label)
        {
            var sub = new ContextMenu { FocusParent = this };
            InitialiseSubMenuEntry(new SubMenuEntry { Label = label }, null, sub);
            return sub;
        }

        public GUIBase AddSeparator()
        {
            var separator = new MenuSeparator();
            AddChildGadget(separator);
            return separator;
        }

        public void RemoveEntry(GUIBase entry) => RemoveGadget(entry);

        public void ActivateMenuAtMousePos(GUIBase owner) => ActivateMenuAtDesktopPos((int)WindowManager.MouseX, (int)WindowManager.MouseY, owner);

        public void ActivateMenuAtDesktopPos(int x, int y, GUIBase owner)
        {
            FocusParent ??= owner;
            Open(x, y);
        }

        private void Open(float x, float y)
        {
            ShowAt(x, y);
            WindowManager.Instance.SetFocus(this);
            OnActiveStateChange.Fire(h => h(true));
        }

        /// <summary>Hides the menu and its open submenu (the menu can be shown again).</summary>
        public override void Close(eWindowCloseReason reason = default)
        {
            ActiveSubMenuEntry = null;
            if (ownerMenu?.activeSub?.SubMenu == this)
                ownerMenu.activeSub = null;
            if (WindowManager.Instance.RemoveWindow(this))
                OnActiveStateChange.Fire(h => h(false));
        }

        protected override rect ComputeRect(rect slot) => FloatingRect();
        protected override void ArrangeChildren(rect content) => StackChildren(content, false);
        protected override float ContentHeight(float w) => StackHeight(w);
    }
}
