/*
 * Editor navigation helpers. GetIdentifierPathAtCursor extracts the dotted identifier path around
 * a column on one line, stepping over bracket and parenthesis groups. GoToToken finds or opens a
 * writable editor view for a token's resource, activates and focuses it, then queues a jump to the
 * token; a "." token jumps to the whole path around it instead. OpenDocumentViewForResource reuses
 * an open writable view or runs an editor-opening command chosen by container kind and looks
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GUI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.Resources;
using SolbeTec.TextEditor;

namespace DalroMex.Feather.Utility
{
  internal static class DocumentUtility
  {
    /// <summary>
    /// Scans backwards for the path start, then forwards for its end. For "a.b[i].c = 1" at column
    /// 8 the backward scan skips "[i]" and stops past index 0, giving start 0; the forward scan
    /// stops at the space, giving "a.b[i].c". At column 0 neither loop runs and the result is an
    /// empty string at start 0.
    /// </summary>
    public static Tuple<string, int, int> GetIdentifierPathAtCursor(this YYCodeEditor.Document doc, int line, int column)
    {
      string text = doc.GetTextForLine(line);
      char awaitedOpeningBracket = '\0';
      int start = column - 1;
      for (; start >= 0; --start)
      {
        char current = text[start];
        // While awaiting an opening bracket every character is skipped, so dots and operators
        // inside the group do not end the path.
        if (awaitedOpeningBracket != '\0')
        {
          if (awaitedOpeningBracket == current)
            awaitedOpeningBracket = '\0';
        }
        else if (current == ']')
          awaitedOpeningBracket = '[';
        else if (current == ')')
          awaitedOpeningBracket = '(';
        else if (!char.IsLetterOrDigit(current) && current != '_' && current != '.')
          break;
      }
      // The loop stops one before the first character of the path, or at -1.
      ++start;
      // Scans forward with no dots allowed, so the path ends at the end of the current identifier,
      // or after the bracket or parenthesis just before the cursor.
      int end = column > 0 && text[column - 1] is ']' or ')' ? column : column - 1;
      for (; end >= 0 && end < text.Length; ++end)
      {
        char current = text[end];
        if (!char.IsLetterOrDigit(current) && current != '_')
          break;
      }
      // A zero or negative length yields an empty string instead of throwing in Substring.
      int length = end - start;
      return Tuple.Create<string, int, int>(length <= 0 ? "" : text.Substring(start, length), line, start);
    }

    public static void GoToToken(Token token)
    {
      string value;
      int line;
      int column;
      YYCodeEditor.DocumentView view = DocumentUtility.OpenDocumentViewForResource(token.Resource);
      if (view == null)
        return;
      DocumentTabItem.FindDocumentTab(token.Resource, default (eDocumentType), false, null)?.ActivateTab();
      if (view.Viewer is GUIBase viewer)
      {
        FeatherModule.Instance.Ide.WindowManager.SetFocus(viewer, true, false, false);
        FeatherModule.Instance.Ide.WindowManager.PanToGadget(viewer);
      }
      // Token line and column are turned into editor positions by subtracting one.
      if (token.Value == ".")
      {
        Tuple<string, int, int> identifierPath = DocumentUtility.GetIdentifierPathAtCursor(view.GetDocument(), token.Line - 1, token.Column - 1);
        value = identifierPath.Item1;
        line = identifierPath.Item2;
        column = identifierPath.Item3;
      }
      else
      {
        value = token.Value;
        line = token.Line - 1;
        column = token.Column - 1;
      }
      // Always deferred to a later pre-process pass, after the opening and focusing above.
      UiDispatcher.Enqueue(() => view.GotoPositionInEditor(value, line, column));
    }

    private static YYCodeEditor.DocumentView OpenDocumentViewForResource(ResourceBase resourceId)
    {
      // Read-only views are ignored, so the jump lands in an editable view.
      YYCodeEditor.DocumentView openView = TextEditorManager.TheCodeEditor.GetDocument(resourceId)?.Views.FirstOrDefault<YYCodeEditor.DocumentView>(x => !x.ReadOnly);
      if (openView != null)
        return openView;
      // A resource without a Feather context cannot be opened here and yields null.
      ResourceContext context = FeatherModule.Instance.Project.Contexts[resourceId];
      if (context == null)
        return null;
      // Defaults to the owner of the code; scripts and rooms open themselves, moments open their
      // timeline two levels up and room instances open their owning room.
      ResourceBase target = context.Container.parent;
      int charNum = 0;
      int lineNum = 0;
      string command;
      if (context.Container is GMScript)
      {
        command = "open_script_editor";
        target = context.Container;
      }
      else if (context.Container.parent is GMObject)
        command = "open_object_editor";
      else if (context.Container.parent is GMTimeline)
        command = "open_timeline_editor";
      else if (context.Container.parent is GMMoment)
      {
        command = "open_timeline_editor";
        target = context.Container.parent.parent;
        charNum = 1;
        lineNum = 1;
      }
      else if (context.Container is GMRoom)
      {
        command = "open_room_editor";
        target = context.Container;
        charNum = 1;
        lineNum = 1;
      }
      else if (context.Container is GMRInstance instance)
      {
        command = "open_room_editor";
        target = instance.OwnerRoom;
      }
      else
        return null;
      // The command gets the target in a list plus a search result naming the parent and the code
      // container.
      SolbeTec.Plugins.Command.execute(command, new object[]
      {
        new List<ResourceBase>() { target },
        new SolbeTec.Utils.SearchReplace.Result()
        {
          resource = context.Container.parent,
          subresource = context.Container,
          charNum = charNum,
          lineNum = lineNum
        }
      });
      // Looked up again after the command; this can still be null if no writable view was opened.
      return TextEditorManager.TheCodeEditor.GetDocument(resourceId)?.Views.FirstOrDefault<YYCodeEditor.DocumentView>(x => !x.ReadOnly);
    }
  }
}
