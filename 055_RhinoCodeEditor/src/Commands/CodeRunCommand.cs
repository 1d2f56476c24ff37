/*
 * Adds the Run command, bound to F5, which holds a synchronous and an asynchronous set of
 * localized title, long title and description. It starts with the synchronous set. OnAsyncChanged
 * switches the Id between editor.runCodeAsync and editor.runCode and swaps all three texts to
 * match m_isAsync. Async callbacks are posted to the Eto application loop.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using System;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.runCode")]
  public class CodeRunCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.RunCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    /// <summary>
    /// These texts are localized once in the constructor, so switching modes only selects between
    /// stored strings.
    /// </summary>
    protected readonly string m_titleSync;
    protected readonly string m_longTitleSync;
    protected readonly string m_descriptionSync;
    protected readonly string m_titleAsync;
    protected readonly string m_longTitleAsync;
    protected readonly string m_descriptionAsync;

    public CodeRunCommand()
    {
      m_titleSync = Rhino.UI.Localization.LocalizeString("Run", 601);
      m_longTitleSync = Rhino.UI.Localization.LocalizeString("Run Script", 602);
      m_descriptionSync = Rhino.UI.Localization.LocalizeString("Run active script", 603);
      m_titleAsync = Rhino.UI.Localization.LocalizeString("Run (Async)", 604);
      m_longTitleAsync = Rhino.UI.Localization.LocalizeString("Run Script (Async)", 605);
      m_descriptionAsync = Rhino.UI.Localization.LocalizeString("Run active script asynchronously", 606);

      Shortcut = Eto.Forms.Keys.F5;
      Title = m_titleSync;
      LongTitle = m_longTitleSync;
      Description = m_descriptionSync;
      Keys = new ShortKeys(Shortcut);
    }

    protected override void OnAsyncChanged()
    {
      // Changing the Id with the texts means the async form is a separate command identity; for
      // example, m_isAsync true gives editor.runCodeAsync.
      Id = m_isAsync ? "editor.runCodeAsync" : "editor.runCode";
      Title = m_isAsync ? m_titleAsync : m_titleSync;
      LongTitle = m_isAsync ? m_longTitleAsync : m_longTitleSync;
      Description = m_isAsync ? m_descriptionAsync : m_descriptionSync;
    }

    /// <summary>
    /// The action is queued with AsyncInvoke, so it runs later on the Eto application loop rather
    /// than inline.
    /// </summary>
    protected override void InvokeAsyncEvent(System.Action action)
    {
      Application.Instance.AsyncInvoke(action);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Running Script", 607);
    }
  }
}
