/*
 * Shows a dialog listing the lint messages that stopped a refactoring. The constructor loads a
 * named layout, sets the window up, adds a header row and one table row per message, and
 * double-clicking a row jumps to the message's start token. The OK button and Escape both close
 * the dialog and return focus to the parent window, and Show builds the window and focuses it.
 */
using System;
using System.Collections.Generic;
using DalroMex.Feather.Utility;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;

namespace DalroMex.Feather.GUI.Windows
{
	/// <summary>
	/// The window that gets displayed when a refactoring operation was unable to be performed successfully.
	/// </summary>
	public sealed class RewriteFailedWindow : Window
	{

		/// <summary>
		/// Both are looked up by name in the loaded layout on each access, so they are valid only
		/// after the layout has been added.
		/// </summary>
		private StackPanel ContentStackPanel => FindGadget<StackPanel>("ContentStackPanel");
		private Button ButtonOk => FindGadget<Button>("ButtonOK");

		/// <summary>
		/// Table holding one row per message below the header.
		/// </summary>
		private readonly TableListBox errors;

		/// <summary>Initializes this <see cref="RewriteFailedWindow"/> object.</summary>
		/// <param name="messages">The messages that caused this failure.</param>
		public RewriteFailedWindow(LintMessageCollection messages)
		{
			// The layout is added and LayoutCreated is called before any gadget is looked up or
			// changed.
			if (messages == null)
				throw new ArgumentNullException(nameof(messages));

			// If this has been called outside of formal initialization, we have to be very careful about modifying Gadgets.
			// The layout manager automatically sets up everything.

			LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("RefactorFailedDialog"));
			LayoutCreated();

			LocaliseTitle = "Feather_RefactorFailedDialog_Title";

			// Marks ButtonOK as the accept button of the dialog.
			AcceptButtonID = "ButtonOK";
			WindowFlags =
				eWindowFlags.Static       |
				eWindowFlags.ModalParent  |
				eWindowFlags.ZeroCanvas   |
				eWindowFlags.CloseButton;

			// resize window
			Width  = new GUIAlignmentInput( 800f, eGUIAlignmentMode.PixelSpace, true );
			// Both sizes are fixed in pixels: 800 by 360.
			Height = new GUIAlignmentInput( 360f, eGUIAlignmentMode.PixelSpace, true );

			ButtonOk.OnButtonClick.DoEveryTime(ButtonOK_OnClick);

			// Escape closes like OK; the handler returns true for every key.
			OnKeyDown.DoEveryTime(delegate (Key _key, uint _scanCode, KeyModifiers _modifiers, bool _repeat)
			{
				// escape key -- close
				if (_key == Key.Escape)
					ButtonOK_OnClick();

				return true;
			});


			errors = new TableListBox() { ScrollPanelFlags = eScrollPanelFlags.Vertical | eScrollPanelFlags.ScrollBar | eScrollPanelFlags.ClipContent };
			ContentStackPanel.AddGadget( BuildHeaderGadget() );
			ContentStackPanel.AddGadget( errors );

			// Messages of type None are left out by Add.
			foreach (LintMessage message in messages)
				Add(message);
		}

		#region Events

		private void ButtonOK_OnClick()
		{
			// Closing as accepted comes first, then focus goes to the parent window.
			Close(eWindowCloseReason.Accepted);

			// focus the parent window
			FeatherModule.Instance.Ide.WindowManager.SetFocus(parent, true, false, false);
		}

		#endregion

		#region Gadget Building

		/// <summary>
		/// Builds the header row; its column widths match the layouts that Add gives each row, so
		/// the headings line up with the cells.
		/// </summary>
		private GUIBase BuildHeaderGadget()
		{
			Grid grid = new Grid();

			// column 0 left padding
			grid.InsertColumn(0, new GridLayout(36f, eGridLayoutMode.PixelSpace));
			// column 1 code
			grid.InsertColumn(1, new GridLayout(64f, eGridLayoutMode.PixelSpace));
			// column 2 message
			grid.InsertColumn(2, new GridLayout(100f, eGridLayoutMode.Weight));
			// column 3 resource
			grid.InsertColumn(3, new GridLayout(120f, eGridLayoutMode.PixelSpace));
			// column 4 line
			grid.InsertColumn(4, new GridLayout(48f, eGridLayoutMode.PixelSpace));
			// column 5 column
			grid.InsertColumn(5, new GridLayout(32f, eGridLayoutMode.PixelSpace));
			// column 6 right padding
			grid.InsertColumn(6, new GridLayout(16f, eGridLayoutMode.PixelSpace));

			// no errors on this one
			grid.AddGadget(new Label(""            ) { }, 0, 0, 1, 1);
			grid.AddGadget(new Label("Code"        ) { StyleName = "basic_label" }, 0, 1, 1, 1);
			grid.AddGadget(new Label("Message"     ) { StyleName = "basic_label" }, 0, 2, 1, 1);
			grid.AddGadget(new Label("Resource"    ) { StyleName = "basic_label" }, 0, 3, 1, 1);
			grid.AddGadget(new Label("Line"        ) { StyleName = "basic_label" }, 0, 4, 1, 1);
			grid.AddGadget(new Label("Column"      ) { StyleName = "basic_label" }, 0, 5, 1, 1);
			grid.AddGadget(new Label(""            ) { }, 0, 6, 1, 1);

			grid.Height      = new GUIAlignmentInput(24, eGUIAlignmentMode.PixelSpace, true);
			// Spans the full width of the content panel and is 24 pixels high.
			grid.Width       = new GUIAlignmentInput(100, eGUIAlignmentMode.RelativeSize);

			return grid;
		}

		/// <summary>
		/// Icon path per lint type; None has no entry, which is why Add returns before the lookup
		/// for it.
		/// </summary>
		private readonly Dictionary<LintType, string> lintIcons = new Dictionary<LintType, string>
		{
			{ LintType.Error    , YoYoPath.Combine("${current_skin}", "Images", "Feather", "LintError.png"     ) },
			{ LintType.Warning  , YoYoPath.Combine("${current_skin}", "Images", "Feather", "LintWarn.png"      ) },
			{ LintType.Suggestion, YoYoPath.Combine("${current_skin}", "Images", "Feather", "LintSuggestion.png") }
		};

		/// <summary>
		/// Adds one row per message: icon, code, text, resource context name, start line, start
		/// column and an empty padding cell.
		/// </summary>
		private void Add(LintMessage message)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			// we should never be in here
			if (message.Type == LintType.None)
				return;

			// Shows an empty name when the start token's resource has no context.
			string contextName = FeatherRuntime.Project.Contexts[message.StartToken.Resource]?.Name ?? "";

			// The row's double-click handler navigates to the message's start token.
			errors.AddRow(
				new GUIBase[]
				{
					new Image { ImagePath = lintIcons [ message.Type ], WidthFlags = eGUIAlignmentFlags.MaintainAspectRatio, Margin = new[] { new GUIAlignmentInput( 5, eGUIAlignmentMode.PixelSpace, true ) } },
					new Label (message.Code   ) { StyleName = "basic_label" },
					new Label (message.Content) { StyleName = "basic_label" },
					new Label(contextName) { StyleName = "basic_label" },
					new Label(message.StartToken.Line  .ToString()) { StyleName = "basic_label" },
					new Label(message.StartToken.Column.ToString()) { StyleName = "basic_label" },
					new Label("") { StyleName = "basic_label" },
				},
				new[]
				{
					new GridLayout(0,   eGridLayoutMode.Auto       ),
					new GridLayout(64,  eGridLayoutMode.PixelSpace ),
					new GridLayout(1,   eGridLayoutMode.Weight     ),
					new GridLayout(120, eGridLayoutMode.PixelSpace ),
					new GridLayout(48,  eGridLayoutMode.PixelSpace ),
					new GridLayout(32,  eGridLayoutMode.PixelSpace ),
					new GridLayout(16,  eGridLayoutMode.PixelSpace ),
				}).OnMouseLeftDoubleClick.DoEveryTime((_x, _y, _) => DocumentUtility.GoToToken(message.StartToken));
		}

		#endregion

		/// <summary>
		/// Creates and opens the <see cref="RewriteFailedWindow"/>.
		/// </summary>
		/// <param name="messages">The messages that caused this failure.</param>
		public static void Show(LintMessageCollection messages, GUIBase parent)
		{
			// The window is added without showing it by default and without modality, then given
			// focus.
			RewriteFailedWindow window = new RewriteFailedWindow(messages);
			FeatherModule.Instance.Ide.WindowManager.AddWindow(window, showOnAdd: false, setModal: false);
			FeatherModule.Instance.Ide.WindowManager.SetFocus(window, true, false, false);
		}
	}
}
