/*
 * Dialog that renames a GML variable across the project. The constructor builds it from the
 * "RefactorDialog" layout, fills the text box with the current identifier selected, and wires
 * Apply, Cancel and Escape. Apply starts a project-wide rename rewrite and, for resource-typed
 * variables, also renames the matching project resource; then it closes the dialog and refocuses
 * the parent. Show adds the dialog and puts focus in its text box.
 */
using System;
using Core.CoreOS.Input;
using CoreResources.Logic;
using DalroMex.Feather.GML.Rewriting;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.Rule.Rewriting;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;

namespace DalroMex.Feather.GUI.Windows
{
  public sealed class ApplyRefactorWindow : SolbeTec.GUI.Gadgets.Window
  {
    /// <summary>
    /// Holds the identifier and type that Apply needs after the dialog has been built.
    /// </summary>
    private readonly GmlVariable oldVariable;

    /// <summary>
    /// Each gadget property searches the window by name on every access, so these names must match
    /// those in the layout.
    /// </summary>
    private Label LabelOldIdentifier => this.FindGadget<Label>(nameof (LabelOldIdentifier));

    private TextBox TextBoxNewIdentifier => this.FindGadget<TextBox>(nameof (TextBoxNewIdentifier));

    private Button ButtonApply => this.FindGadget<Button>(nameof (ButtonApply));

    private Button ButtonCancel => this.FindGadget<Button>(nameof (ButtonCancel));

    public ApplyRefactorWindow(GmlVariable oldVariable)
    {
      if (oldVariable == null)
        throw new ArgumentNullException(nameof (oldVariable));
      LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("RefactorDialog"));
      this.LayoutCreated();
      this.LocaliseTitle = "Feather_RefactorDialog_Title";
      this.AcceptButtonID = "ButtonApply";
      this.WindowFlags = eWindowFlags.OnScreen | eWindowFlags.Resizable | eWindowFlags.SystemMemu | eWindowFlags.Closeable;
      this.Width = new GUIAlignmentInput(360f, eGUIAlignmentMode.Absolute, true);
      this.Height = new GUIAlignmentInput(150f, eGUIAlignmentMode.Absolute, true);
      this.LabelOldIdentifier.Caption = Language.GetString("Feather_RefactorDialog_Content1", oldVariable.Identifier);
      this.ButtonApply.OnButtonClick.DoEveryTime(new ButtonClick(this.ButtonApply_OnClick));
      this.ButtonCancel.OnButtonClick.DoEveryTime(new ButtonClick(this.ButtonCancel_OnClick));
      // Escape is hooked on both the text box and the window, so it cancels wherever focus is.
      this.TextBoxNewIdentifier.OnKeyDown.DoEveryTime(new KeyDownCallback(this.OnKeyDownCallback));
      this.OnKeyDown.DoEveryTime(new KeyDownCallback(this.OnKeyDownCallback));
      this.TextBoxNewIdentifier.Text = oldVariable.Identifier;
      this.TextBoxNewIdentifier.SelectAll();
      this.oldVariable = oldVariable;
    }

    private void ButtonApply_OnClick()
    {
      string text = this.TextBoxNewIdentifier.Text;
      FeatherRuntime.Rewriter.ApplyToAll(new RenameIdentifierRewriter(this.oldVariable, text));
      // Resource-typed variables also name a project resource, looked up by the old identifier; if
      // none has that name, only the scripts are rewritten.
      if (this.oldVariable.Type.Type == eGmlType.Resource)
      {
        ResourceBase resourceBase;
        if ((resourceBase = ProjectInfo.Current.FindResourceByName(this.oldVariable.Identifier)) != null)
          resourceBase.name = text;
      }
      this.Close(eWindowCloseReason.ByKeyboard);
      UiDispatcher.Invoke(() => FeatherModule.Instance.Ide.WindowManager.SetFocus(this.parent, true, false, false));
    }

    private void ButtonCancel_OnClick()
    {
      this.Close(eWindowCloseReason.ByKeyboard);
      FeatherModule.Instance.Ide.WindowManager.SetFocus(this.parent, true, false, false);
    }

    /// <summary>
    /// Only Escape is consumed (returns true); every other key returns false.
    /// </summary>
    private bool OnKeyDownCallback(Key key, uint scanCode, KeyModifiers modifiers, bool repeat)
    {
      if (key != Key.Escape)
        return false;
      this.ButtonCancel_OnClick();
      return true;
    }

    /// <summary>
    /// Focus goes to the window first and then to its text box, so typing starts in the new-name
    /// field.
    /// </summary>
    public static void Show(GmlVariable variable)
    {
      if (variable == null)
        throw new ArgumentNullException(nameof (variable));
      ApplyRefactorWindow applyRefactorWindow = new ApplyRefactorWindow(variable);
      FeatherModule.Instance.Ide.WindowManager.AddWindow(applyRefactorWindow, false, false);
      FeatherModule.Instance.Ide.WindowManager.SetFocus(applyRefactorWindow, true, false, false);
      FeatherModule.Instance.Ide.WindowManager.SetFocus(applyRefactorWindow.TextBoxNewIdentifier, true, false, false);
    }
  }
}
