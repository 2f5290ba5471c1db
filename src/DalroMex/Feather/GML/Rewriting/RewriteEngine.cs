/*
 * Applies an AST-rewriting visitor to GML scripts, either to one resource context or to every
 * script-owning context in the project on a long-running background task. Each rewrite parses the
 * script text from its document handler, runs the visitor, reprints the tree and writes the text
 * back only when it actually changed. The public single-context overload reports failures to the
 * user and can save and reparse afterwards. The bulk path turns that per-context reparse off and
 * reparses the whole project once at the end. A static flag turns away new bulk runs while one is
 * active, and progress updates reach the UI through UiDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GUI;
using DalroMex.Feather.GUI.Windows;
using DalroMex.Feather.Utility;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using DalroMex.Feather.GML.Parser.Visitors;

namespace DalroMex.Feather.GML.Rewriting
{
  internal sealed class RewriteEngine : IFeatherRewriteEngine
  {
    /// <summary>
    /// Set by ApplyToAll before its task starts and cleared in the task's finally block; while set,
    /// further ApplyToAll calls return at once and do nothing.
    /// </summary>
    private static bool blockApply;

    public void ApplyToAll(RewriteVisitor visitor, bool notifyUser = true)
    {
      if (visitor == null)
        throw new ArgumentNullException(nameof (visitor));
      if (FeatherModule.Instance.Project == null || RewriteEngine.blockApply)
        return;
      RewriteEngine.blockApply = true;
      Task.Factory.StartNew(() =>
      {
        // Input stays blocked for the whole loop and is released in finally, so an exception from
        // one context still unblocks the IDE and clears the flag.
        IDE.BlockInput();
        RewriteEngine.SetAnalysisProgress(0.0f);
        try
        {
          List<ResourceContext> list = FeatherModule.Instance.Project.Contexts.ToList<ResourceContext>();
          for (int index = 0; index < list.Count; ++index)
          {
            ResourceContext context = list[index];
            if (context.OwnsScript)
            {
              // Progress is the share of contexts reached so far, e.g. index 5 of 20 gives 0.25;
              // contexts that own no script are skipped without an update.
              RewriteEngine.SetAnalysisProgress((float) index / list.Count);
              // reparse is false here so contexts are not reparsed one by one; the project is
              // reparsed once after the loop.
              this.ApplyTo(context, visitor, notifyUser, false);
            }
          }
        }
        finally
        {
          RewriteEngine.SetAnalysisProgress(1f);
          IDE.UnblockInput();
          RewriteEngine.blockApply = false;
        }
        // Placed after the finally block, so saving and the project reparse run only if the loop
        // completed without throwing.
        global::Feather.Ui.FileCache.ProcessContentToSave();
        FeatherModule.Instance.ParseProject(true);
      }, TaskCreationOptions.LongRunning);
    }

    public bool ApplyTo(
      ResourceContext context,
      RewriteVisitor visitor,
      bool notifyUser = true,
      bool reparse = true)
    {
      if (context == null)
        throw new ArgumentNullException(nameof (context));
      if (visitor == null)
        throw new ArgumentNullException(nameof (visitor));
      if (FeatherModule.Instance.Project == null)
        return false;
      LintMessageCollection messages;
      // False means the rewrite failed; true means it succeeded or there was nothing to change.
      bool succeeded = RewriteEngine.ApplyTo(context, visitor, out messages);
      if (!succeeded && notifyUser)
      {
        // Collected lint messages get their own window; with none, a generic warning points the
        // user to the log.
        if (messages.Count > 0)
          RewriteFailedWindow.Show(messages, FeatherModule.Instance.Ide.WindowManager.ActiveGadget);
        else
          MessageDialog.ShowUnlocalisedWarning("Feather - Rewrite Engine Failure", "Rewrite Engine failed to correctly rewrite a valid script.\r\nDetails have been logged to the Output window. Please report this issue with the details provided there.");
      }
      // Runs whether the rewrite succeeded, failed or changed nothing.
      if (reparse)
      {
        global::Feather.Ui.FileCache.ProcessContentToSave();
        FeatherModule.Instance.ParseContext(context);
      }
      return succeeded;
    }

    public object GenerateWorkspaceEdit(RewriteVisitor visitor, bool notifyUser = true) => throw new InvalidOperationException("Not intended for Feather Plugin");

    private static bool ApplyTo(
      ResourceContext context,
      RewriteVisitor visitor,
      out LintMessageCollection messages)
    {
      if (context == null)
        throw new ArgumentNullException(nameof (context));
      if (visitor == null)
        throw new ArgumentNullException(nameof (visitor));
      messages = new LintMessageCollection(context.Project);
      ResourceContext scriptContext;
      // Empty loop body: climbs ParentContext until it reaches a context that owns a script, or
      // runs out of parents.
      for (scriptContext = context; scriptContext != null && !scriptContext.OwnsScript; scriptContext = scriptContext.ParentContext)
      {
      }
      // No owning script or no document handler means there is nothing to rewrite, which counts as
      // success.
      if (scriptContext == null || !scriptContext.OwnsScript)
        return true;
      DocumentHandler documentHandler = DocumentHandler.ResolveFor(scriptContext);
      if (documentHandler == null)
        return true;
      try
      {
        string contents = documentHandler.GetContents();
        // Tokenizer and parser both record their diagnostics into messages, which the public
        // overload may show.
        ScriptExpression scriptExpression = new Parser.Parser(new Tokenizer(contents, documentHandler.Resource, messages, null), messages).ParseScript();
        // The visitor must be given the owning context before Accept is called.
        visitor.CurrentContext = scriptContext;
        Expression rewrittenScript = scriptExpression.Accept<Expression>(visitor);
        if (!visitor.DidModifyAst)
          return true;
        string reprintedScript = ReprintBuilder.Build(rewrittenScript);
        // A modified tree that reprints to identical text still leaves the document untouched.
        if (contents == reprintedScript)
          return true;
        documentHandler.SetContents(reprintedScript);
      }
      catch (FatalParserException ex)
      {
        // Recorded as error GM1100 at the offending token, so the caller has a message to show.
        messages.Add(LintType.Error, ex.Token, "GM1100", ex.Message);
        return false;
      }
      catch (Exception ex)
      {
        // Other exceptions are only logged, and break into an attached debugger; messages may then
        // be empty.
        Log.Write(eLog.All, ex.GenerateExceptionBlock());
        if (Debugger.IsAttached)
          Debugger.Break();
        return false;
      }
      return true;
    }

    /// <summary>
    /// Called from the background task; UiDispatcher runs it inline on the main thread or queues
    /// it. A value of 1 or more completes the bar instead of updating it.
    /// </summary>
    private static void SetAnalysisProgress(float progress) => UiDispatcher.Invoke(() =>
    {
      if (progress >= 1)
        FeatherModule.Instance.Ide.WindowManager.CompleteProgressBar("Feather_ApplyRewrite");
      else
        FeatherModule.Instance.Ide.WindowManager.UpdateProgressBar("Feather_ApplyRewrite", progress);
    });
  }
}
