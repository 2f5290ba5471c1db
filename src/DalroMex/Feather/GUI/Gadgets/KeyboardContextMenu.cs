using System.Linq;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace DalroMex.Feather.GUI.Gadgets
{
	/// <summary>
	/// Context menu that selects its first entry on activation and supports arrow, Return and
	/// Escape navigation.
	/// </summary>
	public sealed class KeyboardContextMenu : ContextMenu
	{
		private bool initialized;
		public KeyboardContextMenu(GUIBase parent)
		{
			this.FocusParent = parent;
			// because of how the logic used by `AddEntry` works, we need to select the first entry AFTER the context menu
			// has been properly initialized, not after the entry was added, so the first `OnActiveStateChange` call is our entry
			this.initialized = false;
			this.OnActiveStateChange.DoEveryTime(this.OnActiveStateChangeCallback);
			this.OnKeyDown.DoEveryTime(this.OnKeyDownCallback);
		}
		
		public KeyboardContextMenu AddKeyboardSubMenu(string text)
		{
			var element = new SubMenuEntry
			{
				Label = text,
			};
			
			// Passes this menu as the submenu's focus parent, which the Left key relies on to
			// return focus here.
			this.InitialiseSubMenuEntry(element, null, new KeyboardContextMenu(this));
			
			return (KeyboardContextMenu) element.SubMenu!;
		}
		
		private void OnActiveStateChangeCallback(bool state)
		{
			// since `OnActiveStateChange.DoOnce` didn't seem to work when testing, we now manually make the first element
			// as selected
			if (state && !this.initialized)
			{
				var first = this.Entries.FirstOrDefault();
				if (first != null)
				{
					first.MouseEnter(0, 0);
					this.initialized = true;
				}
			}
		}
		
		private bool OnKeyDownCallback(Key key, uint scanCode, KeyModifiers modif, bool repeat)
		{
			// Only MenuEntry items take part, so separators are skipped during navigation.
			var entries = this.Entries.OfType<MenuEntry>().ToList();
			
			switch (key)
			{
				// move down
				case Key.DOWN:
				{
					for (var i = 0; i < entries.Count; i++)
						if (entries[i].IsMouseOver)
						{
							entries[i].MouseLeave(0, 0);
							// Wraps to the top after the last entry; the Up case mirrors this by
							// wrapping to the bottom.
							entries[(i + 1) % entries.Count].MouseEnter(0, 0);
							break;
						}
					break;
				}
				// move up
				case Key.UP:
				{
					for (var i = entries.Count - 1; i >= 0; i--)
						if (entries[i].IsMouseOver)
						{
							var next = i - 1;
							if (next < 0)
								next = entries.Count - 1;
							
							entries[i].MouseLeave(0, 0);
							entries[next].MouseEnter(0, 0);
							break;
						}
					break;
				}
				case Key.RETURN:
				{
					for (var i = entries.Count - 1; i >= 0; i--)
						if (entries[i].IsMouseOver)
							entries[i].ClickButton();
					break;
				}
				// move to submenu
				case Key.RIGHT:
				{
					for (var i = entries.Count - 1; i >= 0; i--)
					{
						var entry = entries[i] as SubMenuEntry;
						if (entry != null && entry.IsMouseOver)
						{
							if (entry.SubMenu != null)
								entry.SubMenu.ActiveSubMenuEntry = null;
							this.ActiveSubMenuEntry = entry;
						}
					}
					
					break;
				}
				// close child menu, focus parent
				case Key.LEFT:
				{
					// Only a submenu has a context menu as focus parent; in the root menu Left
					// does nothing.
					if (this.FocusParent is ContextMenu contextMenu)
					{
						contextMenu.ActiveSubMenuEntry = null;
						FeatherModule.Instance.Ide.WindowManager.SetFocus(this.FocusParent, true);
					}
					break;
				}
				// close everything
				case Key.ESCAPE:
				{
					this.Close();
					FeatherModule.Instance.Ide.WindowManager.SetFocus(this.FocusParent, true);
					break;
				}
			}
			
			// we return true to eat key presses
			return true;
		}
	}
}
