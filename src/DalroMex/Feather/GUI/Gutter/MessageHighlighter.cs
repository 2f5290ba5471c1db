/*
 * Draws squiggly underlines under lint messages in a code editor view and finds which messages lie
 * under the mouse pointer. Both paths look up the document's resource context and walk its
 * messages and those of every nested function context, mapping each message's start and end tokens
 * to a span in the text. Rendering is done in one pass when the first visible line is asked for.
 * Edits made at the cursor are tracked per document in a shared static table so a message's span
 * can grow or shrink before the lint messages are rebuilt, and that table entry is dropped again
 * through the reset callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DalroMex.Feather.GML.Lexer;
using Core.CoreOS.Input;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.Graphics;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using YYCodeEditor;
using YYCodeEditor.Commands;

namespace DalroMex.Feather.GUI.Gutter
{
	/// <summary>
	/// Plugin responsible for rendering all lint messages that are associated with the document.
	/// </summary>
	public sealed class MessageHighlighter : IGutterPlugin
	{

		/// <summary>
		/// Records a single in-progress edit in a document: the character index where it began and
		/// how far the length of the token covering that index has changed since.
		/// </summary>
		private sealed class ModificationTracking
		{
			/// <summary>
			/// Absolute character index of the edit, as computed by GetIndexFromCursorPos.
			/// </summary>
			public int Position;
			/// <summary>
			/// Added to the length of a message's start token when that token covers Position.
			/// </summary>
			public int LengthDelta;
		}

		// These are just settings, so just persist them across all projects.
		private static Dictionary<LintType, Colour> lintTypeColors;

		/// <summary>
		/// Shared by every view and keyed by document, holding at most one tracked edit per
		/// document until ResetCursorTracking removes it.
		/// </summary>
		private static readonly ConcurrentDictionary<Document, ModificationTracking> DocumentModifications = new ConcurrentDictionary<Document, ModificationTracking>();

		/// <inheritdoc cref="IGutterPlugin.Priority" />
		public int Priority => -100;

		/// <inheritdoc cref="IGutterPlugin.PluginType" />
		public eGutterPluginType PluginType => eGutterPluginType.Decorations;

		/// <summary>
		/// Refreshes plugin settings.
		/// </summary>
		/// <param name="forceColorRefresh">Whether to force refresh colors.</param>
		public static void Refresh(bool forceColorRefresh = false)
		{
			// Colours are built once and kept; later calls do nothing unless a refresh is forced.
			if (!forceColorRefresh && lintTypeColors != null)
				return;

			lintTypeColors = new Dictionary<LintType, Colour>
			{
				{ LintType.Error       , FeatherModule.Instance.Settings.Highlighting.Error       },
				{ LintType.Warning     , FeatherModule.Instance.Settings.Highlighting.Warning     },
				{ LintType.Suggestion  , FeatherModule.Instance.Settings.Highlighting.Suggestion }
			};
		}

		/// <summary>
		/// Returns the messages whose span covers the character under the mouse, or null when there
		/// is no context, no text panel, no valid position or any exception is thrown.
		/// </summary>
		internal static IReadOnlyList<LintMessage> GetActiveMessages(DocumentView file)
		{
			try
			{
				Document             document = file.GetDocument();
				ResourceBase         resource = document.Subresource ?? document.Resource;
				ResourceContext      context  = FeatherModule.Instance.Project?.Contexts[resource];
				if (context == null)
					return null;

				TextEditorPanel view = file.Viewer as TextEditorPanel;
				if (view == null)
					return null;

				// Converts the window mouse position into the panel's coordinates, then into a
				// cursor line and character column.
				float mx = WindowManager.MouseX - view.AbsoluteMouseInputRect.x;
				float my = WindowManager.MouseY - view.AbsoluteMouseInputRect.y;
				view.Layout.ConvertRelativePositionToGadgetOrigin((int)mx, (int)my, out mx, out my);

				view.ClipPosToCursorPos((int)mx, (int)my, out int tx, out int ty);
				int cx = view.DocumentView.DisplayXToCharPos(tx, ty);

				// mouse position default
				if (ty < 0 || cx < 0)
					return null;

				// Line and column become 1-based here so they can be compared directly with token
				// Line and Column values.
				ty++;
				cx++;

				var result = new List<LintMessage>(context.Messages.Count);
				CollectMessages(context, result, ty, cx);

				return result;

				// swallow all exceptions regardless, 100% crash prevention
			}
			catch { return null; }

			// Adds matching messages from nested function contexts first, then this context's own,
			// so the list holds them in that order.
			void CollectMessages(ResourceContext context, List<LintMessage> list, int line, int column)
			{
				LintMessageCollection messages = context.Messages;

				// recursively collect messages from all contexts
				for (int i = 0; i < context.Meta.Functions.Count; i++)
					CollectMessages(context.Meta.Functions[i], list, line, column);

				for (int i = 0; i < messages.Count; i++)
				{
					LintMessage message = messages[i];

					if (message.Type == LintType.None)
						continue;

					// A token that came from a macro expansion is measured at its macro reference
					// instead.
					Token start = message.StartToken.MacroReference ?? message.StartToken;
					Token end   = message.EndToken?  .MacroReference ?? message.EndToken ?? start;

					int tokenStartLine = start.Line, tokenStartCol = start.Column;
					// The end column is one past the last character of the end token, e.g. column
					// 5 with a value of length 3 gives 8; when the token has no value the column
					// is 1.
					int tokenEndLine   = end  .Line, tokenEndCol   = end  .Value?.Length + end?.Column ?? 1;

					// The message is kept when the cursor lies between start and end inclusive.
					if (CompareCursorPos(tokenStartLine, tokenStartCol, line, column) <= 0 &&
                        CompareCursorPos(tokenEndLine  , tokenEndCol  , line, column) >= 0)
						list.Add(message);
				}
			}
		}

		#region Rendering

		/// <inheritdoc cref="IGutterPlugin.GetWidth"/>
		public int GetWidth(DocumentView file) => 0;

		/// <inheritdoc cref="IGutterPlugin.Setup"/>
		public void Setup(DocumentView file, ResourceBase res, float left) => Refresh();

		/// <inheritdoc cref="IGutterPlugin.RequiresRender"/>
		public bool RequiresRender(DocumentView file, ResourceBase res) => false;

		/// <inheritdoc cref="IGutterPlugin.RenderLine"/>
		public void RenderLine(
			DocumentView file,
			int lineNumber,
			rect pluginArea,
			rect fullLineArea,
			bool readOnly,
			int foldedLines)
		{
			// Every step below returns quietly when a project, context or text panel is missing,
			// or while the debug view is active.
			ResourceContextCollection contexts = FeatherModule.Instance.Project?.Contexts;
			if (contexts == null)
				return;

			Document document = file.GetDocument();
			ResourceBase resource = document.Subresource ?? document.Resource;
			ResourceContext context = contexts[resource];
			if (context == null)
				return;

			TextEditorPanel view = file.Viewer as TextEditorPanel;
			if (view == null)
				return;

			if (view.ActiveDebugView)
				return;

			// everything visible is rendered once, on the first visible line
			if (lineNumber != view.FirstVisibleLine)
				return;

			float gutterLeft = view.GetGutterWidth(true) - view.HorizontalScrollValue;
			float scrollTop  = -view.VerticalScrollValue;
			float right      = view.GetGutterWidth(true);

			// The visible range is shifted to 1-based to match token line numbers.
			view.DocumentView.ResolveVisibleLineRange(view.TopLine, view.MaxVisibleLines, out int topLine, out int botLine);
			topLine++;
			botLine++;

			RenderHighlightings(document, view, context, gutterLeft, scrollTop, right, topLine, botLine);
		}

		/// <summary>
		/// Draws underlines for this context's messages whose start line falls between topLine and
		/// bottomLine, after first recursing into the nested function contexts.
		/// </summary>
		private static void RenderHighlightings(Document doc, TextEditorPanel view, ResourceContext context, float aleft, float atop, float aright, int topLine, int bottomLine)
		{
			float lineHeight = doc.Settings.StyleConfig.LineHeight;
			LintMessageCollection messages = context.Messages;

			for (int i = 0; i < context.Meta.Functions.Count; i++)
				RenderHighlightings(doc, view, context.Meta.Functions[i], aleft, atop, aright, topLine, bottomLine);

			// mod stays null when no edit is tracked for this document.
			DocumentModifications.TryGetValue(doc, out ModificationTracking mod);

			for (int i = 0; i < messages.Count; i++)
			{
				LintMessage message = messages[i];
				if (message.Type == LintType.None)
					continue;

				Token start = message.StartToken.MacroReference ?? message.StartToken;
				Token end   = message.EndToken?.MacroReference ?? message.EndToken;

				// Length starts as the start token's text length, or 1 when it has no value.
				int index  = start.Position;

				int length = start.Value?.Length ?? 1;
				// If the tracked edit falls inside the start token, its length change is applied,
				// e.g. a 5-character token with a delta of 2 becomes 7.
				if (mod != null && index <= mod.Position && index + length > mod.Position)
					length += mod.LengthDelta;

				if (start.Line < topLine || start.Line > bottomLine)
					continue;

				// String tokens get 2 more characters and preprocessor name or contents tokens 3
				// more.
				if (start.Type == TokenType.String)
					length  += 2;
				else if (start.Type == TokenType.PreprocessorNameConstant || start.Type == TokenType.PreprocessorContents)
					length += 3;

				if (end != null)
				{
					int endLength = end.Value?.Length ?? 1;
					// This sets length to the full span from the start token to the end of the end
					// token, e.g. start at 10, end at 20 with length 4 gives 14.
					length += end.Position - start.Position + endLength - length;

					if (end.Type == TokenType.String)
						length  += 2;
					else if (end.Type == TokenType.PreprocessorNameConstant || end.Type == TokenType.PreprocessorContents)
						length += 3;
				}

				// A span is at least one character, and a single constant or preprocessor token is
				// underlined as one character.
				length = Math.Max(length, 1);
				if (length != 1 && start == end && start.Type is TokenType.Constant or TokenType.Preprocessor)
					length = 1;
				// Messages starting on a collapsed line are not drawn.
				if (view.DocumentView.IsLineCollapsed(start.Line - 1))
					continue;

				// Visible row index used for vertical placement; it advances by one for each text
				// line the message covers.
				int indexLine = view.DocumentView.GetVisibleLineIndex(start.Line - 1);
				int startLine = start.Line - 1, startIndex = start.Column - 1;
				int endLine = (end ?? start).Line - 1;

				for (int line = startLine; line <= endLine; line++)
				{
					// First line runs from the start column to its end, or for the whole length if
					// the message is on one line; the last line is cut to its own length.
					int currentLinePos = line == startLine ? startIndex : 0;
					int currentLineLen;
					if (line == startLine)
						currentLineLen = startLine == endLine ? length : doc.GetLineLength(line, false) - startIndex;
					else if (line == endLine)
						currentLineLen = Math.Min((start ?? end).Column + length - 1, doc.GetLineLength(line, false));
					else
						currentLineLen = length;

				 	// Character positions are turned into display x offsets so the segment's left
				 	// edge and width follow the editor's own layout.
				 	float rowBegin = doc.CharPosToDisplayX(currentLinePos             , line      , true);
				 	float segmentLeft = aleft + rowBegin;
				 	float segmentTop = atop + lineHeight * indexLine;

				 	float width    = doc.CharPosToDisplayX(currentLinePos + currentLineLen, line, true) - rowBegin;
				 	float height   = lineHeight - 1f;

				 	// Only a segment reaching past aright is drawn; if it begins before aright,
				 	// its left part is trimmed, e.g. left 50, width 100, aright 80 gives left 80,
				 	// width 70.
				 	if (segmentLeft + width > aright)
				 	{
				 		if (segmentLeft < aright)
				 		{
				 			float realOffset = aright - segmentLeft;
				 			segmentLeft += realOffset;
				 			width  = width > realOffset ? width - realOffset : 0;
				 		}

				 		DrawSquigglyUnderline(segmentLeft, segmentTop + height, width, lintTypeColors [ message.Type ]);
				 	}

				 	indexLine++;
				}
			}
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Releases held resources by the given <see cref="ResourceContext"/>, if applicable, or does nothing.
		/// </summary>
		/// <param name="context">The <see cref="ResourceContext"/> to release resources from.</param>
		public static void ResetCursorTracking(ResourceContext context)
		{
			// Looks up the document that holds the context; when the editor has none open, there
			// is nothing to clear.
			Document doc = TextEditorManager.TheCodeEditor.GetDocument(context.Container);
			if (doc == null)
				return;

			DocumentModifications.TryRemove(doc, out _);
		}

		/// <summary>Tracks the length change of an edit made at the cursor of a document.</summary>
		/// <param name="docView">The view of the edited document.</param>
		/// <param name="args">The cursor movement arguments.</param>
		public static void HandleOnCursorMoved(DocumentView docView, CursorMovedArgs args)
		{
			Document doc = docView.GetDocument();
			// Continues only for commands that are not in the list inside IsEditOperation.
			if (!IsEditOperation(docView.CurrentCommand))
				return;

			int index = GetIndexFromCursorPos(doc, args.Line, args.Column);
			// A later move sets the delta from the first recorded index, e.g. Position 40 and a
			// new index of 43 gives 4.
			if (DocumentModifications.TryGetValue(doc, out ModificationTracking track))
				track.LengthDelta = index - track.Position + 1;
			else
			{
				// STUPID HACK TO ADAPT TO ARBITRARY CHANGES
				int delta = docView.CurrentCommand == eCommand.Deletion ? -1 : 1;
				// The first move records the index and a delta of -1 for a deletion or +1
				// otherwise.
				DocumentModifications[doc] = new ModificationTracking { Position = index, LengthDelta = delta };
			}
		}

		public static void HandleOnSelectionChanged(DocumentView docView)
		{
		}

		#endregion

		#region Drawing Helpers

		/// <summary>
		/// True for any command other than the listed insert, overwrite, line, undo and replace
		/// commands.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEditOperation(eCommand command) => command
			is not (eCommand.InsertChar
			or eCommand.InsertTabulation
			or eCommand.OverwriteChar
			or eCommand.InsertLn
			or eCommand.SplitLn
			// simply because YYC doesn't give a shit about redo events, and ignores them
			or eCommand.GenericUndo

			or eCommand.ReplaceLnRange
			or eCommand.ReplaceLn
			// replacing on every character would be stupid, just shown on save
			or eCommand.ReplaceContext);

		/// <summary>
		/// Emits a line strip that zigzags one pixel above and two below y every 3 pixels, e.g.
		/// width 10 gives points at 0, 3, 6 and 9.
		/// </summary>
		private static void DrawSquigglyUnderline(float x, float y, float width, Colour color)
		{
			if (width <= 0)
				return;

			float current = 0;
			bool upper = false;

			var pb = new PrimitiveBuilder<VertexFormatXYC>(
				ePrimType.LineStrip,
				(int)width / 3, "lintHighlighting");

			while (current <= width)
			{
				pb.AddXYC(x + current, y + (upper ? 2 : -1), color);

				current += 3f;
				upper    = !upper;
			}

			pb.End();
		}

		private static int GetIndexFromCursorPos(Document doc, int line, int column)
		{
			if (doc == null)
				throw new ArgumentNullException(nameof(doc));

			int iter = 0, index =  0;
			while (iter < line)
			{
				index += doc.GetLineLength(iter, true);
				iter++;
			}

			return index + column - 1;
		}

		/// <summary>
		/// Orders positions by line first, then by column; -1 means a is before b.
		/// </summary>
		private static int CompareCursorPos(int al, int ac, int bl, int bc)
		{
			if (al == bl && ac == bc)
				return 0;

			if (al < bl || al == bl && ac < bc)
				return -1;

			return 1;
		}

		#endregion

	}
}
