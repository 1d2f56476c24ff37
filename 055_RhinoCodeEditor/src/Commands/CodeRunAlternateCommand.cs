/*
 * Adds an alternate run command whose identity and texts depend on two things: whether the
 * editor's codes can debug (run versus debug) and the base m_isAsync flag (sync versus async).
 * Twelve localized strings cover title, long title and description for the four combinations.
 * ResetIdentity chooses among them whenever the async flag or the model changes. Execute builds
 * the matching kind and passes it to ExecuteCode.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.runCodeAlt", (CommandExposure)3)]
  public class CodeRunAlternateCommand<TEditor> : ExecuteAsyncCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// The strings are grouped by run or debug and by sync or async, and ResetIdentity selects one
    /// of four for each text kind.
    /// </summary>
    protected readonly string m_titleRunSync;
    protected readonly string m_titleRunAsync;
    protected readonly string m_titleDebugSync;
    protected readonly string m_titleDebugAsync;
    protected readonly string m_longTitleRunSync;
    protected readonly string m_longTitleRunAsync;
    protected readonly string m_longTitleDebugSync;
    protected readonly string m_longTitleDebugAsync;
    protected readonly string m_descRunSync;
    protected readonly string m_descRunAsync;
    protected readonly string m_descDebugSync;
    protected readonly string m_descDebugAsync;

    public CodeRunAlternateCommand()
    {
      m_titleRunSync = Rhino.UI.Localization.LocalizeString("Run (No Debug)", 615);
      m_titleRunAsync = Rhino.UI.Localization.LocalizeString("Run (No Debug - Async)", 617);
      m_titleDebugSync = Rhino.UI.Localization.LocalizeString("Debug", 608);
      m_titleDebugAsync = Rhino.UI.Localization.LocalizeString("Debug (Async)", 611);
      m_longTitleRunSync = Rhino.UI.Localization.LocalizeString("Run Without Debugging", 724);
      m_longTitleRunAsync = Rhino.UI.Localization.LocalizeString("Run Without Debugging (Async)", 725);
      m_longTitleDebugSync = Rhino.UI.Localization.LocalizeString("Debug Script", 609);
      m_longTitleDebugAsync = Rhino.UI.Localization.LocalizeString("Debug Script (Async)", 612);
      m_descRunSync = Rhino.UI.Localization.LocalizeString("Run script without stopping at breakpoints", 616);
      m_descRunAsync = Rhino.UI.Localization.LocalizeString("Run script without stopping at breakpoints asynchronously", 619);
      m_descDebugSync = Rhino.UI.Localization.LocalizeString("Debug active script", 610);
      m_descDebugAsync = Rhino.UI.Localization.LocalizeString("Debug active script asynchronously", 613);

      // Only the synchronous run texts are set here; ResetIdentity replaces them once the async
      // flag or the model changes.
      Title = m_titleRunSync;
      Description = m_descRunSync;
    }

    public override Task Execute(CancellationToken token)
    {
      // When the code can debug this runs a Run build, otherwise a Debug build, mirroring the
      // identity chosen in ResetIdentity.
      BuildKind kind = m_editor.Codes.CanDebug ? BuildKind.Run : BuildKind.Debug;
      return ExecuteCode(kind);
    }

    protected override void OnAsyncChanged()
    {
      ResetIdentity();
    }

    protected override void OnModelChanged()
    {
      // The base handler runs first, and then ResetIdentity reads CanDebug from the model as it
      // now stands.
      base.OnModelChanged();
      ResetIdentity();
    }

    protected override void InvokeAsyncEvent(Action action)
    {
      // Queues the action on the Eto application loop instead of running it inline.
      Eto.Forms.Application.Instance.AsyncInvoke(action);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Running Script", 620);
    }

    /// <summary>
    /// For example, CanDebug true with m_isAsync false gives Id editor.runCode and the "Run Without
    /// Debugging" texts. CanDebug false with m_isAsync true gives editor.debugCode and the "Debug
    /// Script (Async)" texts.
    /// </summary>
    protected void ResetIdentity()
    {
      var run = m_editor.Codes.CanDebug;
      Id = run ? "editor.runCode" : "editor.debugCode";

      // tS, ltS and dS hold the async choice and tSy, ltSy and dSy the sync choice for the current
      // mode; m_isAsync then picks one of each pair.
      var tS = run ? m_titleRunAsync : m_titleDebugAsync;
      var tSy = run ? m_titleRunSync : m_titleDebugSync;
      Title = m_isAsync ? tS : tSy;

      var ltS = run ? m_longTitleRunAsync : m_longTitleDebugAsync;
      var ltSy = run ? m_longTitleRunSync : m_longTitleDebugSync;
      LongTitle = m_isAsync ? ltS : ltSy;

      var dS = run ? m_descRunAsync : m_descDebugAsync;
      var dSy = run ? m_descRunSync : m_descDebugSync;
      Description = m_isAsync ? dS : dSy;
    }
  }
}
