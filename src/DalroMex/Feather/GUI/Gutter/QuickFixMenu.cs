using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using YYCodeEditor;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using DalroMex.Feather.GUI.Gadgets;

namespace DalroMex.Feather.GUI.Gutter
{
	/// <summary>
	/// Gutter plugin that draws a marker on the cursor line when quick fixes apply there, and opens
	/// a nested menu of those fixes by click or hotkey.
	/// </summary>
	public sealed class QuickFixMenu : IGutterPlugin
	{
		private DocumentView currentView;
		
		private int menuX,
		            menuY;
		private float left;
		private bool isHovering;
		
		private readonly ToolTip toolTip;
		private readonly TextureRef featherIcon;
		/// <summary>
		/// Keeps each menu paired with its submenus by name, since the menu API offers no lookup of
		/// existing child entries.
		/// </summary>
		private sealed class MenuTracking
		{
			public KeyboardContextMenu Entry     { get; }
			
			public Dictionary<string, MenuTracking> Children { get; }
			
			
			public MenuTracking(KeyboardContextMenu entry)
			{
				this.Entry    = entry ?? throw new ArgumentNullException(nameof(entry));
				this.Children = new Dictionary<string, MenuTracking>();
			}
			
			
			public MenuTracking AddSubMenu(string name)
			{
				if (name == null)
					throw new ArgumentNullException(nameof(name));
				
				var submenu = new MenuTracking(this.Entry.AddKeyboardSubMenu(name));
				// Dictionary.Add throws on a duplicate name; callers check Children first.
				this.Children.Add(name, submenu);
				return submenu;
			}
		}
		
		/// <summary>
		/// Negative priority relative to other gutter plugins; 16 pixels wide to fit the icon.
		/// </summary>
		public int              Priority   => -100;
		public eGutterPluginType PluginType => eGutterPluginType.GutterLines;
		
		
		private GadgetShortcut? QuickFixMenuShortcut { get; set; }
		public QuickFixMenu()
		{
			var iconRef = ImageManager.Load(YoYoPath.Combine("${current_skin}", "Images", "Feather", "Icon16Feather.png"));
			this.toolTip    = new ToolTip {ShowAnimation = false};
			this.featherIcon = TextureManager.Create(iconRef);
			
			Command.add(this.HandleContextMenuOpen, "feather_open_quickfix_menu", "", "open alt menu");
		}
		
		public int GetWidth(DocumentView view)
			=> 16;
		
		public void Setup(DocumentView view, ResourceBase _, float _left)
		{
			this.currentView = view;
			
			// Handlers are removed before being added so repeated Setup calls on the same panel
			// never register them twice.
			if (view.Viewer is TextEditorPanel editorPanel)
			{
				editorPanel.OnMouseMove.Remove(this.MouseMove);
				editorPanel.OnMouseMove.DoEveryTime(this.MouseMove);
				
				editorPanel.OnMouseDown.Remove(this.MouseDown);
				editorPanel.OnMouseDown.DoEveryTime(this.MouseDown);
				
				// The shortcut is registered once per plugin instance and unregistered when the
				// panel it was bound to is destroyed, so the next Setup registers it again.
				if (this.QuickFixMenuShortcut == null)
				{
					var hk = KeyboardShortcutManager.GetHotkeyByName("Open QuickFix Menu");
					if (hk != null)
					{
						var sc = new GadgetShortcut(hk, () => Command.execute("feather_open_quickfix_menu"), editorPanel);
						
						KeyboardShortcutManager.RegisterShortcut(sc);
						this.QuickFixMenuShortcut = sc;
						
						editorPanel.OnDestroyed.DoOnce(_ =>
						{
							KeyboardShortcutManager.UnregisterShortcut(this.QuickFixMenuShortcut);
							this.QuickFixMenuShortcut = null;
						});
					}
				}
			}
			this.left          = _left;
		}
		
		public bool RequiresRender(DocumentView view, ResourceBase res)
			=> false;
		
		public void RenderLine(DocumentView view, int lineIdx, rect pluginArea, rect fullLineArea, bool readOnly, int foldedLines)
		{
			if (view is null || lineIdx != view.CursorPos.Line) // we only show indicators on the current line, no need to bother with the rest
				return;
			
			var firstAction = YieldAvailableActions(view).FirstOrDefault();
			if (firstAction is null)
				return;
			
			// Only draws when the first fix found belongs to the cursor line, which is also the
			// line being rendered.
			if (view.CursorPos.Line == firstAction.Line && lineIdx == firstAction.Line)
			{
				if (view.Viewer is TextEditorPanel editorPanel)
				{
					// Records the desktop position just below and right of the icon so the menu
					// opened from the keyboard appears at the marker rather than the mouse.
					this.menuX = (int) editorPanel.AbsoluteContentRect.x + (int) fullLineArea.x + 16;
					this.menuY = (int) editorPanel.AbsoluteContentRect.y + (int) fullLineArea.y + 18;
				}
				
				Scene.DrawTexturedQuad(this.featherIcon, new point(fullLineArea.x + 16, fullLineArea.y), null);
			}
		}
		
		private void MouseMove(float mouseX, float mouseY, eMouseButtons buttons)
		{
			if (this.currentView is null)
				return;
			
			// if the context menu window is active, we deactivate our tooltip (the override deactivation doesn't seem to work ?)
			// and we skip the logic since we shouldn't be showing anything while it's being displayed
			if (FeatherModule.Instance.Ide.WindowManager.ActiveWindow is ContextMenu)
			{
				this.toolTip.DeactivateToolTip(true);
				return;
			}
			
			if (!(this.currentView.Viewer is TextEditorPanel editorPanel))
				return;
			
			this.isHovering = false;
			
			// thanks to the `MouseMove` API being awful we have to convert their coords to something sane ourselves
			var gutterArea  = editorPanel.Layout.GetRelativeAreaRect(2);
			var contentArea = editorPanel.RelativeContentRect;
			
			var cursorPosX    = (int) Math.Floor(mouseX - gutterArea.x - contentArea.x);
			var cursorPosY    = (int) Math.Floor(mouseY - gutterArea.y - contentArea.y);
			
			// check if mouse is hovering over gutter area
			if (cursorPosX >= this.left + 16 && cursorPosX <= this.left + 32)
			{
				// then we convert the full gutter's Y coord to an idx with `ClipPosToCursorPos` which accounts for folds
				editorPanel.ClipPosToCursorPos(cursorPosX, cursorPosY, out _, out var cursorPosLine, null);
				
				// and show tooltips only for the current cursor pos
				if (cursorPosLine == this.currentView.CursorPos.Line)
				{
					var list = YieldAvailableActions(this.currentView).ToList();
					
					if (list.Count > 0)
					{
						// The group with the lowest name sorts first; only a group prefixed "10_"
						// counts as a preferred fix worth naming in the tooltip.
						var firstAction = list.MinBy(x => x.Group);
						if (firstAction is not null && !firstAction.Group.StartsWith("10_"))
							firstAction = null;
						
						this.toolTip.Caption = firstAction is not null ? $"{firstAction.Description} (Ctrl+Q)" : "Open Quick Fix Menu (Ctrl+Q)";
						this.toolTip.ActivateToolTip();
						
						this.isHovering = true;
					}
				}
			}
			
			if (!this.isHovering)
			{
				// only deactivate tooltip if nothing was hovered over before
				this.toolTip.DeactivateToolTip(true);
			}
		}
		
		/// <summary>
		/// Only a left click that lands while the tooltip is showing opens the menu; the hover flag
		/// is cleared so one click opens it once.
		/// </summary>
		private void MouseDown(float mouseX, float mouseY, eMouseButtons buttons)
		{
			if (buttons.HasFlag(eMouseButtons.MOUSE_BUTTON_LEFT) && this.isHovering)
			{
				Command.execute("feather_open_quickfix_menu");
				this.isHovering = false;
			}
		}
		
		private void HandleContextMenuOpen()
		{
			if (this.currentView is null)
				return;
			
			var editorPanel = this.currentView.Viewer as TextEditorPanel;
			
			// there isn't a lot of way to generate complex structures without starting from an existing menu with children paths already associated with it
			// so we need to keep track of all the children menu entries as well via this class
			var rootEntry = new KeyboardContextMenu(editorPanel);
			var rootTracking = new MenuTracking(rootEntry);
			
			var buffer = new StringBuilder(64);
			
			var displayedCategory = false;
			
			GUIBase lastSeparator = null;
			
			foreach (var group in YieldAvailableActions(this.currentView).GroupBy(x => x.Group).OrderBy(x => x.Key))
			{
				displayedCategory = true;
				
				var displayedEntry = false;
				foreach (var rule in group)
				{
					var menuTracking = rootTracking; // start is the root menu
					
					// create the menu path, displaying the correct menu and submenu names as we build it
					// if the item already exists we use the old entry
					buffer.Clear();
					
					var escaping = false;
					var parts    = new List<string>(4);
					// Splits the description on '/' into menu path parts, with backslash escaping
					// the next character, so "Refactor/Split\/Join" gives ["Refactor",
					// "Split/Join"]. Empty parts from doubled or edge slashes are dropped.
					foreach (var c in rule.Description) // split the path at the / marks
					{
						if (escaping)
						{
							escaping = false;
							buffer.Append(c);
							continue;
						}
						
						if (c == '/')
						{
							if (buffer.Length > 0)
								parts.Add(buffer.ToString());
							
							buffer.Clear();
							
							continue;
						}
						else if (c == '\\')
						{
							escaping = true;
							continue;
						}
						
						buffer.Append(c);
					}
					
					if (buffer.Length > 0)
						parts.Add(buffer.ToString());
					
					// Every part but the last names a submenu, reused through Children when an
					// earlier rule already created it; the last part is the clickable entry.
					for (var i = 0; i < parts.Count - 1; i++)
					{
						var subName = parts[i];
						if (!menuTracking.Children.TryGetValue(subName, out var tracking))
							tracking = menuTracking.AddSubMenu(subName);
						
						menuTracking = tracking;
					}
					// A description with no non-empty parts (empty, or only slashes) leaves parts
					// empty and this index becomes -1.
					menuTracking.Entry.AddEntry(parts[parts.Count - 1], rule.IconPath, null, rule.Action.Invoke);
					displayedEntry = true;
				}
				
				// we add a separator to the end of the set.
				if (displayedEntry)
					lastSeparator = rootTracking.Entry.AddSeparator();
			}
			
			// A separator follows every group, so the trailing one is removed to avoid a divider
			// at the bottom of the menu.
			if (lastSeparator != null)
				rootTracking.Entry.RemoveEntry(lastSeparator);
			
			// no assists? no point in showing the menu so we don't bother
			if (!displayedCategory)
				return;
			
			// then show the context menu if there isn't one already
			rootEntry.ActivateMenuAtDesktopPos(this.menuX, this.menuY, editorPanel);
		}
		
		/// <summary>
		/// Lazily yields fixes at the cursor from the innermost scope outward; yields nothing
		/// without a project, document or context.
		/// </summary>
		private static IEnumerable<QuickFixAction> YieldAvailableActions(DocumentView view)
		{
			if (view is null)
				throw new ArgumentNullException(nameof(view));
			
			if (FeatherModule.Instance.Project is null)
				yield break;
			
			var document = view.GetDocument();
			if (document is null)
				yield break;
			
			var localContext = FeatherModule.Instance.Project.Contexts[document.Subresource ?? document.Resource];
			if (localContext == null)
				yield break;
			
			int line   = view.CursorPos.Line,
			    column = view.CursorPos.Column;
			
			// Climbs at most 16 scopes outward from the cursor, yielding matching fixes from each,
			// so a cycle in the scope chain cannot loop forever.
			for (var iter = 0; iter < 0x10; iter++)
			{
				// first iterates over quick fixes in the local scope (top_level/0_example)
				for (var i = 0; i < localContext.QuickFixes.Count; i++)
				{
					var action = localContext.QuickFixes[i];
					
					var shouldDisplay = action.Line == line;
					// A column range of -1 on either end means the fix covers the whole line;
					// otherwise the cursor column must fall inside it, ends included.
					if (shouldDisplay && action.ColumnStart != -1 && action.ColumnEnd != -1)
					   shouldDisplay = column >= action.ColumnStart && column <= action.ColumnEnd;
					
					if (shouldDisplay)
						yield return action;
				}
				
				// since QuickFixes are directly relative to their scope, owner of the found scope can be grep'd
				var scope = localContext.Meta.Intellisense.GetScopeAtCursorPos(line, column);
				if (scope is null)
					yield break;
				
				// we have to make sure we don't stay in the same scope (otherwise we loop infinitely)
				var isSameScope = localContext == scope.Local;
				localContext = scope.Local;
				
				if (isSameScope)
					yield break;
			}
		}
	}
}
