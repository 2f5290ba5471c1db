/*
 * Shows a project's lint messages as a scrollable, sortable, filterable table and lets the user
 * select, copy and jump to them. Refresh collects messages from every resource context, counts
 * them by type, drops the filtered ones and sorts the rest into one list. The layout, render and
 * mouse handlers all read that list, where row i sits at i times the row height. The list is
 * guarded by a lock because Refresh and Clear pass their redraw to UiDispatcher. The hovered
 * message and the selection set are kept separately and decide each row's background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Core.CoreOS.Input;
using DalroMex.Feather.Utility;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.Utils;
using IconTTF = Graphics.IconTTF;
using Key = Core.CoreOS.Input.Key;

namespace DalroMex.Feather.GUI.Gadgets;

/// <summary>
/// Custom-drawn gadget: rows are drawn directly in HandleOnRender. Column positions are read from
/// the header grid passed in, so the header and rows stay aligned.
/// </summary>
public sealed class MessagesListBox : GUIBase {
	#region Statics

	/// <summary>
	/// Added to the font height to give each row's height, e.g. a 16 px font gives 24 px rows.
	/// </summary>
	private const int RowMargin = 8;
	/// <summary>
	/// Holds icons for Error, Warning and Suggestion only. Ignore messages never reach rendering,
	/// because IsMessageFiltered always hides them.
	/// </summary>
	private static readonly Dictionary<LintType, TextureRef> Icons;
	private static readonly rect BackPlateArea;
	/// <summary>
	/// Cache of resource icons shared by every instance. Nothing in this class removes entries, and
	/// a resource that is still loading or failed to load is also kept here.
	/// </summary>
	private static readonly Dictionary<ResourceBase, ResourceIcon> ResourceIcons;

	static MessagesListBox() {
		Icons = new Dictionary<LintType, TextureRef> {
			{ LintType.Error, LoadTexture("${current_skin}", "Images", "Feather", "LintError.png") },
			{ LintType.Warning, LoadTexture("${current_skin}", "Images", "Feather", "LintWarn.png") },
			{ LintType.Suggestion, LoadTexture("${current_skin}", "Images", "Feather", "LintSuggestion.png") }
		};
		BackPlateArea = new rect();
		ResourceIcons = new Dictionary<ResourceBase, ResourceIcon>();
	}

	#endregion

	#region CSS

	[CSS("font", "Font used for drawing this label", eCSSMode.CopyValue)]
	public FontTTF Font { get; set; }

	#endregion

	/// <summary>
	///     The colour of the highlight behind the selected gadget
	/// </summary>
	[CSS("selection_colour", "controls the colour of the highlight behind the selected gadget", eCSSMode.CopyValue)]
	public Colour HighlightColour { get; set; } = Colour.DarkBlue;

	/// <summary>
	///     The colour of the highlight behind the gadget the dragged gadget is currently over
	/// </summary>
	[CSS("mouse_over_colour", "controls the colour of the highlight behind the gadget the dragged gadget is currently over", eCSSMode.CopyValue)]
	public Colour MouseOverColour { get; set; } = Colour.Blue;

	/// <summary>
	/// Changing the sort re-sorts the current list in place under the lock rather than
	/// re-collecting messages, then requests a new layout.
	/// </summary>
	public LintMessageSortBy SortByMethod {
		get => sortByMethod;
		set {
			if (sortByMethod == value) {
				return;
			}

			sortByMethod = value;
			lock (padLock) {
				SortMessages(messages, value);
			}

			DirtyLayout();
		}
	}
	
	/// <summary>
	///     The Filter
	/// </summary>
	public string FilterText {
		get => filterText;
		set {
			if (filterText == value) {
				return;
			}

			// Empty or null turns text filtering off. A whitespace-only value trims to an empty
			// string, which every IndexOf call matches, so it hides nothing.
			filterText = string.IsNullOrEmpty(value) ? null : value.Trim();
			Refresh(true);
		}
	}

	/// <summary>
	///     The Filter
	/// </summary>
	public bool FilterErrors {
		// True hides errors, because IsMessageFiltered returns this flag as its "filtered" result.
		// The same applies to the warning and suggestion flags below.
		get => filterErrors;
		set {
			if (filterErrors == value) {
				return;
			}

			filterErrors = value;
			Refresh(true);
		}
	}

	public bool FilterWarns {
		get => filterWarns;
		set {
			if (filterWarns == value) {
				return;
			}

			filterWarns = value;
			Refresh(true);
		}
	}

	public bool FilterSuggestions {
		get => filterSuggestions;
		set {
			if (filterSuggestions == value) {
				return;
			}

			filterSuggestions = value;
			Refresh(true);
		}
	}
	
	/// <summary>
	/// Counts are taken before filtering, so they include hidden messages of each type. They do not
	/// include Ignore messages.
	/// </summary>
	public int ErrorCount { get; private set; }

	public int WarnCount { get; private set; }

	public int SuggestionCount { get; private set; }
	
	private LintMessageSortBy sortByMethod;
	private string filterText;
	private bool filterErrors;
	private bool filterWarns;
	private bool filterSuggestions;

	/// <summary>
	/// Row under the pointer. It is drawn with MouseOverColour, which takes priority over the
	/// selection highlight.
	/// </summary>
	private LintMessage mouseOverMessage;
	
	/// <summary>
	/// Filtered, sorted rows in display order. Every read or write goes through padLock.
	/// </summary>
	private readonly List<LintMessage> messages;
	/// <summary>
	/// The selection is not cleared by Refresh or Clear, so it can keep messages that are no longer
	/// listed.
	/// </summary>
	private readonly HashSet<LintMessage> selectedMessages;

	private readonly Grid headerGrid;
	private readonly ScrollPanel scrollPanel;
	/// <summary>
	/// Serialises access to messages between Refresh or Clear callers and the UI-thread layout,
	/// render and mouse handlers.
	/// </summary>
	private readonly object padLock;

	/// <summary>
	/// headerGrid is required because rendering reads the left edges of its columns 1 to 5.
	/// </summary>
	public MessagesListBox(Grid headerGrid, ScrollPanel scrollPanel) : base("grid_container") {
		if (headerGrid == null) {
			throw new ArgumentNullException(nameof(headerGrid));
		}

		Font = IDE.Font;
		messages = new List<LintMessage>(256);
		selectedMessages = new HashSet<LintMessage>(4);
		this.headerGrid = headerGrid;
		this.scrollPanel = scrollPanel;
		padLock = new object();
		OnLayoutUpdate.DoEveryTime(HandleOnLayoutUpdate);
		OnRender.DoEveryTime(HandleOnRender);
		OnMouseLeftDoubleClick.DoEveryTime(HandleMouseLeftDoubleClick);
		OnMouseDown.DoEveryTime(HandleMouseDown);
		OnMouseOver.DoEveryTime(HandleMouseOver);
		OnMouseMove.DoEveryTime(HandleMouseMove);
	}

	/// <summary>
	/// Rebuilds the list from scratch. With refreshUi false the data changes but no relayout is
	/// requested.
	/// </summary>
	public void Refresh(bool refreshUi = true) {
		lock (padLock) {
			ResourceContextCollection allContexts = FeatherModule.Instance.Project.Contexts;
			messages.Clear();
			int errorCount = 0;
			int warnCount = 0;
			int suggestionCount = 0;
			for (int i = 0; i < allContexts.Count; i++) {
				ResourceContext context = allContexts[i];
				for (int m = 0; m < context.Messages.Count; m++) {
					LintMessage message = context.Messages[m];
					// Types outside the three counted ones are not counted, but they can still
					// pass the filter below.
					switch (message.Type) {
						case LintType.Error:
							errorCount++;
							break;
						case LintType.Warning:
							warnCount++;
							break;
						case LintType.Suggestion:
							suggestionCount++;
							break;
					}

					if (IsMessageFiltered(message)) {
						continue;
					}

					messages.Add(message);
				}
			}

			ErrorCount = errorCount;
			WarnCount = warnCount;
			SuggestionCount = suggestionCount;
			SortMessages(messages, sortByMethod);
		}

		if (refreshUi) {
			UiDispatcher.Invoke(() => DirtyLayout());
		}
	}

	/// <summary>
	/// Empties only the displayed list. The counts and the selection keep their values until the
	/// next Refresh.
	/// </summary>
	public void Clear() {
		lock (padLock) {
			messages.Clear();
		}

		UiDispatcher.Invoke(() => DirtyLayout());
	}

	public void CopySelectedMessagesToClipboard() {
		StringBuilder sb = new StringBuilder(selectedMessages.Count * 64);
		foreach (LintMessage message in selectedMessages) {
			sb.Append(message.Type.ToString()[0]);
			sb.Append(' ');
			sb.Append(message.Code);
			sb.Append(' ');
			sb.Append(message.Content);
			sb.Append(' ');
			sb.Append(message.ResourceName);
			sb.Append(' ');
			sb.Append(message.StartToken.Line);
			sb.Append(':');
			sb.Append(message.StartToken.Column);
			sb.Append('\n');
		}

		SystemClipboard.SetText(sb.ToString());
	}

	/// <summary>
	/// Selects only the rows that are currently listed, so filtered-out messages are not included.
	/// </summary>
	public void SelectAll() {
		selectedMessages.Clear();
		lock (padLock) {
			foreach (LintMessage message in messages) {
				selectedMessages.Add(message);
			}
		}

		this.DirtyLayout();
	}

	/// <summary>
	/// Clears the selection only. The list of messages is unchanged.
	/// </summary>
	public void ClearAll() {
		selectedMessages.Clear();
		this.DirtyLayout();
	}

	/// <summary>
	/// Clears the hover once the pointer has left the gadget, so a row does not stay highlighted.
	/// It reads the global mouse position, not the arguments.
	/// </summary>
	private void HandleMouseMove(float mouseX, float mouseY, eMouseButtons buttons) {
		if (WindowManager.MouseIsOverGadget(this, WindowManager.MouseX, WindowManager.MouseY) || mouseOverMessage == null) {
			return;
		}

		mouseOverMessage = null;
		DirtyLayout();
	}

	private void HandleMouseDown(float mouseX, float mouseY, eMouseButtons buttons) {
		if (buttons.HasFlag(eMouseButtons.Left)) {
			// Without Ctrl a click replaces the selection. With Ctrl it only adds, so a Ctrl-click
			// on an already selected row does not deselect it. A plain click on empty space clears
			// the selection.
			if (!KeyboardManager.IsKeyDown(Key.LeftControl) && !KeyboardManager.IsKeyDown(Key.RightControl)) {
				selectedMessages.Clear();
			}
			
			LintMessage clicked = GetMouseOverMessage(mouseX, mouseY);
			if (clicked != null) {
				selectedMessages.Add(clicked);
			}
			DirtyLayout();
		}
		else if (buttons.HasFlag(eMouseButtons.Right)) {
			LintMessage message = GetMouseOverMessage(mouseX, mouseY);
			// A single selection is replaced by the right-clicked row. A multi-row selection is
			// kept and the clicked row is added, so Copy in the menu acts on the whole group.
			if (selectedMessages.Count == 1) {
				selectedMessages.Clear();
			}
			if (message != null) {
				selectedMessages.Add(message);
			}
			DirtyLayout();
			InvokeContextMenu();
		}
	}

	private void HandleMouseOver(float mouseX, float mouseY, eMouseButtons buttons) {
		LintMessage message = GetMouseOverMessage(mouseX, mouseY);
		if (message != mouseOverMessage) {
			mouseOverMessage = message;
			DirtyLayout();
		}
	}

	/// <summary>
	/// Jumps the editor to the message's first token, then selects the row with the same Ctrl rule
	/// as a left click.
	/// </summary>
	private void HandleMouseLeftDoubleClick(float mouseX, float mouseY, eMouseButtons buttons) {
		LintMessage message = GetMouseOverMessage(mouseX, mouseY);
		if (message != null) {
			DocumentUtility.GoToToken(message.StartToken);
			if (!KeyboardManager.IsKeyDown(Key.LeftControl) && !KeyboardManager.IsKeyDown(Key.RightControl)) {
				selectedMessages.Clear();
			}
			
			selectedMessages.Add(message);
			DirtyLayout();
		}
	}

	private LintMessage GetMouseOverMessage(float mouseX, float mouseY) {
		// Divides the pointer's distance below the content top by the row height. For example, 50
		// px with 24 px rows gives index 2. A negative distance casts toward zero, which is why
		// the bounds check returns null outside the list.
		int index = (int) ((WindowManager.MouseY - Layout.AbsoluteContentRect.y) / (Font.GetHeight() + RowMargin));
		lock (padLock) {
			return index >= 0 && index < messages.Count ? messages[index] : null;
		}
	}

	/// <summary>
	/// Resizes the content area to fit every row, e.g. 10 rows of 24 px need 240 px. The difference
	/// from the current height is applied, and the position is shifted by the matching offset.
	/// </summary>
	private void HandleOnLayoutUpdate(bool updated, rect contentArea, rect clipArea) {
		if (!updated) {
			return;
		}

		float height;
		lock (padLock) {
			height = messages.Count * (Font.GetHeight() + RowMargin);
		}

		Layout.AdjustAreaDimensions(0, height - contentArea.h);
		Layout.AdjustAreaPositions(0, -(contentArea.y - (height - contentArea.h)));
	}

	/// <summary>
	/// Draws only rows inside the scroll panel's visible range. top and bottom are in the same
	/// coordinates as pos, which is i times the row height. Each column's x is its header cell's
	/// left edge plus 6 px.
	/// </summary>
	private void HandleOnRender(TimeSpan deltaTime, rect contentArea) {
		float top = scrollPanel.VerticalScrollValue;
		float bottom = top + scrollPanel.VerticalPageSize;
		float height = Font.GetHeight() + RowMargin;
		float codeLeft = headerGrid[1, 0].Left.value + 6;
		float contentLeft = headerGrid[2, 0].Left.value + 6;
		float resourceLeft = headerGrid[3, 0].Left.value + 6;
		float lineLeft = headerGrid[4, 0].Left.value + 6;
		float columnLeft = headerGrid[5, 0].Left.value + 6;
		lock (padLock) {
			// Pads the visible range by one row on each side. For example, top 100, bottom 300 and
			// 24 px rows give rows 3 to 12.
			int start = Math.Max(0, (int) (top / height) - 1);
			int end = Math.Min(messages.Count, (int) (bottom / height) + 1);
			for (int i = start; i < end; i++) {
				float pos = i * height;
				LintMessage message = messages[i];
				if (pos + height < top || pos > bottom) {
					continue;
				}

				// The row background colour is also passed to each back plate, so the plates match
				// hover, selection or the plain margin.
				Colour color = MarginColour;
				
				if (message == mouseOverMessage) {
					color = MouseOverColour;
					Scene.DrawQuad(contentArea.left, pos, contentArea.w, height, color);
				}
				else if (selectedMessages.Contains(message)) {
					color = HighlightColour;
					Scene.DrawQuad(contentArea.left, pos, contentArea.w, height, color);
				}

				float lineTop = pos + 4;
				RenderTexture(Icons[message.Type], contentArea.left + 8, lineTop, color: Colour.White);
				float codeWidth = TextRenderer.DrawOrderedText(message.Code, codeLeft, lineTop, Font, eFontAlign.Left, eFontAlign.Middle, ContentColour);
				// Each back plate is drawn after its own text but before the next column's text.
				// It hides text that overruns into the next column while the next column stays
				// readable on top.
				RenderBackPlate(codeWidth, height, pos, codeLeft, contentLeft - 18, contentArea.right, color);
				float contentWidth = TextRenderer.DrawOrderedText(message.Content, contentLeft, lineTop, Font, eFontAlign.Left, eFontAlign.Middle, ContentColour);
				RenderBackPlate(contentWidth, height, pos, contentLeft, resourceLeft - 18, contentArea.right, color);
				// Fits the icon inside a 16 px box and keeps its aspect ratio. For example, a
				// 32x16 region draws 16x8 with a 4 px vertical offset, and an 8x16 region draws
				// 8x16 with a 4 px horizontal offset.
				if (TryGetOrCreateIconForResource(message.StartToken.Resource, out TextureRef texture, out irect region)) {
					int iconWidth;
					int iconHeight;
					int xOffset;
					int yOffset;
					if (region.w < region.h) {
						iconWidth = (int) ((float) region.w / region.h * 16f);
						iconHeight = 16;
						xOffset = (16 - iconWidth) / 2;
						yOffset = 0;
					}
					else {
						iconWidth = 16;
						iconHeight = (int) ((float) region.h / region.w * 16f);
						xOffset = 0;
						yOffset = (16 - iconHeight) / 2;
					}

					RenderTexture(texture, resourceLeft + xOffset, lineTop + yOffset, iconWidth, iconHeight, region, StyleManager.DefaultFontIconColour);
				}
				// The resource name starts one row height plus 4 px right of the column edge,
				// which leaves room for the icon.
				float resourceWidth = TextRenderer.DrawOrderedText(message.ResourceName, resourceLeft + height + 4, lineTop, Font, eFontAlign.Left, eFontAlign.Middle, ContentColour);
				RenderBackPlate(resourceWidth, height, pos, resourceLeft + height + 4, lineLeft - 18, contentArea.right, color);
				float lineWidth = TextRenderer.DrawOrderedText(message.StartToken.Line.ToString(), lineLeft, lineTop, Font, eFontAlign.Left, eFontAlign.Middle, ContentColour);
				RenderBackPlate(lineWidth, height, pos, lineLeft, columnLeft - 18, contentArea.right, color);
				TextRenderer.DrawOrderedText(message.StartToken.Column.ToString(), columnLeft, lineTop, Font, eFontAlign.Left, eFontAlign.Middle, ContentColour);
			}
		}
	}

	/// <summary>
	/// Returns the cached icon if it is ready. A missing context, or an object parent that has a
	/// sprite, returns false without caching, so the lookup runs again on the next frame. Any other
	/// icon is cached at once, even when it is still loading.
	/// </summary>
	private static bool TryGetOrCreateIconForResource(ResourceBase key, out TextureRef texture, out irect region) {
		if (!ResourceIcons.TryGetValue(key, out ResourceIcon icon)) {
			ResourceContext resourceContext = FeatherModule.Instance.Project?.Contexts[key];
			if (resourceContext == null) {
				texture = null;
				region = null;
				return false;
			}

			icon = new ResourceIcon();
			ResourceBase target = resourceContext.Container;
			// Events take their parent resource's icon.
			if (target is GMEvent) {
				target = target.parent;
			}

			string iconPath = ResourcesHelper.GetResourceIcon(target);
			IconTTF iconTTF = IconTTF.FromString(iconPath);
			if (iconTTF != null) {
				if (resourceContext.Container.parent is GMObject gmObject && gmObject.spriteId != null) {
					texture = null;
					region = null;
					return false;
				}

				// Font icons are taken from the glyph atlas. The region is the glyph's slot in its
				// texture page, and a texture is created over that whole page.
				iconTTF.FontSize = 24;
				CachedGlyph cachedGlyph = iconTTF.GetGlyph();
				icon.Region = new irect(cachedGlyph.slot.loc.x, cachedGlyph.slot.loc.y, cachedGlyph.width, cachedGlyph.height, true);
				icon.Texture = TextureManager.Create(cachedGlyph.slot.TexturePage.GetActualTexture().ImageRef);
			}
			else {
				// Image icons load asynchronously. Until the callback sets Texture, the cached
				// entry makes this method return false. A failed load leaves Texture null, so that
				// resource never gets an icon.
				icon.IconImageRef = ImageManager.Load(iconPath, (image, success) => {
					if (success && image != null) {
						icon.Region = new irect(0, 0, image.width, image.height, false);
						icon.Texture = TextureManager.Create(image);
					}

					icon.IconImageRef = null;
				});
			}

			ResourceIcons.Add(key, icon);
		}

		if (icon.Texture == null) {
			texture = null;
			region = null;
			return false;
		}

		texture = icon.Texture;
		region = icon.Region;
		return true;
	}
	
	/// <summary>
	/// Mutable because the load callback fills in Texture and Region after the entry has already
	/// been cached. IconImageRef holds the pending load until the callback clears it.
	/// </summary>
	private sealed record ResourceIcon {
		public ImageRef IconImageRef { get; set; }
		public TextureRef Texture { get; set; }
		public irect Region { get; set; }
	}

	/// <summary>
	/// Copy and Select All are always offered. The issue, severity and preference entries appear
	/// only when exactly one message is selected.
	/// </summary>
	private void InvokeContextMenu() {
		ContextMenu menu = new ContextMenu();
		menu.AddEntry("Copy", null, KeyboardShortcutManager.GetHotkeyByName("Copy"), CopySelectedMessagesToClipboard);
		menu.AddEntry("Select All", null, KeyboardShortcutManager.GetHotkeyByName("Select All"), SelectAll);
		// The lambdas below capture this message as it was when the menu opened, not the selection
		// at the time of the click.
		LintMessage message = selectedMessages.Count == 1 ? selectedMessages.First() : null;
		if (message != null) {
			menu.AddSeparator();
			menu.AddEntry("Go to Issue", () => { DocumentUtility.GoToToken(message.StartToken); });
			ContextMenu submenu = menu.AddSubMenu($"Configure '{message.Code}' Severity");
			// Severity changes update the stored rule and save the settings. The list itself is
			// not refreshed here.
			submenu.AddEntry("Error", () => { FeatherModule.Instance.Settings.LintRule.Get(message.Code).Type = LintType.Error; FeatherModule.Instance.Settings.Save(); });
			submenu.AddEntry("Warn", () => { FeatherModule.Instance.Settings.LintRule.Get(message.Code).Type = LintType.Warning; FeatherModule.Instance.Settings.Save(); });
			submenu.AddEntry("Suggestion", () => { FeatherModule.Instance.Settings.LintRule.Get(message.Code).Type = LintType.Suggestion; FeatherModule.Instance.Settings.Save(); });
			submenu.AddEntry("Ignore", () => { FeatherModule.Instance.Settings.LintRule.Get(message.Code).Type = LintType.Ignore; FeatherModule.Instance.Settings.Save(); });
			submenu.AddSeparator();
			submenu.AddEntry("Go To Preference", () => {
				Command.execute("open_prefs_tree", new object[] {
					"cloud.Feather Settings.Message Severity." + message.Code
				});
			});
		}
		menu.ActivateMenuAtMousePos(this);
	}
	
	/// <summary>
	/// Skipped when the text ends before the plate's start. For example, with textLeft 100 and
	/// plateLeft 280, a width of 150 needs no plate. A width of 200 covers from 280 to the right
	/// edge.
	/// </summary>
	private static void RenderBackPlate(float width, float height, float top, float textLeft, float plateLeft, float plateRight, Colour backColor) {
		if (width <= plateLeft - textLeft) {
			return;
		}

		// BackPlateArea is one shared static rect reused for each plate, so this method must only run
		// from the render thread.
		BackPlateArea.left = plateLeft;
		BackPlateArea.w = plateRight - plateLeft;
		BackPlateArea.top = top;
		BackPlateArea.h = height;
		TextRenderer.DrawRect(BackPlateArea, backColor);
	}
	
	/// <summary>
	/// Turns a pixel region into UV coordinates, e.g. a 16 px region at x 32 on a 256 px texture
	/// gives u 0.125 to 0.1875. No region uses the whole texture, and missing sizes default to the
	/// texture's size.
	/// </summary>
	private static void RenderTexture(TextureRef texture, float x, float y, float? width = null, float? height = null, irect region = null, Colour color = default) {
		if (texture == null) {
			throw new ArgumentNullException(nameof(texture));
		}

		float u0, v0, u1, v1;
		if (region == null) {
			u0 = v0 = 0;
			u1 = v1 = 1;
		}
		else {
			float texW = texture.width, texH = texture.height;
			u0 = region.x / texW;
			v0 = region.y / texH;
			u1 = (region.x + region.w) / texW;
			v1 = (region.y + region.h) / texH;
		}
		
		// Six vertices make the two triangles that RenderImage adds. End submits them.
		PrimitiveBuilder<VertexFormatXYCUV> builder = new PrimitiveBuilder<VertexFormatXYCUV>(ePrimType.TriangleList, 6, "Icon").SetTexture1(texture);
		RenderImage(builder, x, y, x + (width ?? texture.width), y + (height ?? texture.height), u0, v0, u1, v1, color);
		builder.End();
	}

	private static void RenderImage(PrimitiveBuilder<VertexFormatXYCUV> builder, float left, float top, float right, float bottom, float u0, float v0, float u1, float v1, Colour col) {
		// floor all our coordinates
		left = (float) Math.Floor(left);
		top = (float) Math.Floor(top);
		right = (float) Math.Floor(right);
		bottom = (float) Math.Floor(bottom);

		// The quad is split into two triangles, top-left to top-right to bottom-right and back
		// through bottom-left, and every corner uses the same colour.
		builder.AddXYCUV(left, top, col, u0, v0);
		builder.AddXYCUV(right, top, col, u1, v0);
		builder.AddXYCUV(right, bottom, col, u1, v1);

		builder.AddXYCUV(right, bottom, col, u1, v1);
		builder.AddXYCUV(left, bottom, col, u0, v1);
		builder.AddXYCUV(left, top, col, u0, v0);
	}

	#region Sorting

	/// <summary>
	/// Each mode has a primary key, then breaks ties by resource name, line and column, then by the
	/// remaining text fields. Descending modes reverse only the primary key, so ties stay
	/// ascending. A value that no case handles leaves the collection order. Code and resource names
	/// compare ordinally and content compares with the invariant culture.
	/// </summary>
	private static void SortMessages(List<LintMessage> messages, LintMessageSortBy sortByMethod) {
		switch (sortByMethod) {
			case LintMessageSortBy.Code:
				messages.Sort((x, y) => {
					int r = string.Compare(x.Code, y.Code, StringComparison.Ordinal);
					r = r != 0 ? r : string.CompareOrdinal(x.ResourceName, y.ResourceName);
					r = r != 0 ? r : x.StartToken.Line.CompareTo(y.StartToken.Line);
					r = r != 0 ? r : x.StartToken.Column.CompareTo(y.StartToken.Column);
					return r;
				});
				break;
			case LintMessageSortBy.CodeDescending:
				messages.Sort((x, y) => {
					int r = string.Compare(y.Code, x.Code, StringComparison.Ordinal);
					r = r != 0 ? r : string.CompareOrdinal(x.ResourceName, y.ResourceName);
					r = r != 0 ? r : x.StartToken.Line.CompareTo(y.StartToken.Line);
					r = r != 0 ? r : x.StartToken.Column.CompareTo(y.StartToken.Column);
					r = r != 0 ? r : string.Compare(x.Content, y.Content, StringComparison.InvariantCulture);
					return r;
				});
				break;
			case LintMessageSortBy.Message:
				messages.Sort((x, y) => {
					int r = string.Compare(x.Content, y.Content, StringComparison.InvariantCulture);
					r = r != 0 ? r : string.CompareOrdinal(x.ResourceName, y.ResourceName);
					r = r != 0 ? r : x.StartToken.Line.CompareTo(y.StartToken.Line);
					r = r != 0 ? r : x.StartToken.Column.CompareTo(y.StartToken.Column);
					r = r != 0 ? r : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
					return r;
				});
				break;
			case LintMessageSortBy.MessageDescending:
				messages.Sort((x, y) => {
					int r = string.Compare(y.Content, x.Content, StringComparison.InvariantCulture);
					r = r != 0 ? r : string.CompareOrdinal(x.ResourceName, y.ResourceName);
					r = r != 0 ? r : x.StartToken.Line.CompareTo(y.StartToken.Line);
					r = r != 0 ? r : x.StartToken.Column.CompareTo(y.StartToken.Column);
					r = r != 0 ? r : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
					return r;
				});
				break;
			case LintMessageSortBy.Resource:
				messages.Sort((x, y) => {
					int r = string.CompareOrdinal(x.ResourceName, y.ResourceName);
					r = r != 0 ? r : x.StartToken.Line.CompareTo(y.StartToken.Line);
					r = r != 0 ? r : x.StartToken.Column.CompareTo(y.StartToken.Column);
					r = r != 0 ? r : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
					r = r != 0 ? r : string.Compare(x.Content, y.Content, StringComparison.InvariantCulture);
					return r;
				});
				break;
			case LintMessageSortBy.ResourceDescending:
				messages.Sort((x, y) => {
					int r = string.CompareOrdinal(y.ResourceName, x.ResourceName);
					r = r != 0 ? r : x.StartToken.Line.CompareTo(y.StartToken.Line);
					r = r != 0 ? r : x.StartToken.Column.CompareTo(y.StartToken.Column);
					r = r != 0 ? r : string.Compare(x.Code, y.Code, StringComparison.Ordinal);
					r = r != 0 ? r : string.Compare(x.Content, y.Content, StringComparison.InvariantCulture);
					return r;
				});
				break;
		}
	}

	#endregion

	#region Filtering

	[MethodImpl(MethodImplOptions.AggressiveOptimization | MethodImplOptions.AggressiveInlining)]
	private bool IsMessageFiltered(LintMessage message) {
		if (this.filterText != null && !CheckMessageMatchesFilterText(message)) {
			return true;
		}
		
		return message.Type switch {
			LintType.Ignore => true,
			
			LintType.Error => filterErrors,
			LintType.Warning => filterWarns,
			LintType.Suggestion => filterSuggestions,
			
			_ => false
		};
	}
	
	/// <summary>
	/// A match in any of the three fields is enough. Codes are matched ordinally ignoring case, and
	/// content and resource names use invariant-culture case-insensitive matching.
	/// </summary>
	private bool CheckMessageMatchesFilterText(LintMessage message) {
		if (message.Code.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0) {
			return true;
		}
		if (message.Content.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0) {
			return true;
		}
		if (message.ResourceName.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0) {
			return true;
		}
		
		return false;
	}

	#endregion

	/// <summary>
	/// Joins the parts into one path and loads the image synchronously. It runs from the static
	/// constructor, so these three images load the first time the class is used.
	/// </summary>
	private static TextureRef LoadTexture(params string[] paths) {
		if (paths == null) {
			throw new ArgumentNullException(nameof(paths));
		}

		string imagePath = YoYoPath.Combine(paths);
		ImageRef imageRef = ImageManager.Load(imagePath);
		return TextureManager.Create(imageRef);
	}
}
