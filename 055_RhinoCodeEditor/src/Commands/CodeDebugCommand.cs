/*
 * Adds the Debug command, bound to Shift+F5, which holds two localized sets of title, long title
 * and description: one for synchronous and one for asynchronous debugging. The constructor starts
 * with the synchronous set. When the base command's m_isAsync flag changes, OnAsyncChanged swaps
 * the Id and all three texts to the matching set. Async callbacks are posted to the Eto
 * application loop.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using System;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.debugCode")]
  public class CodeDebugCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.DebugCommand<TEditor> where TEditor : IEditor
  {
    public Keys Shortcut { get; }

    /// <summary>
    /// These texts are localized once here, so OnAsyncChanged only picks between stored strings.
    /// </summary>
    protected readonly string m_titleSync;
    protected readonly string m_longTitleSync;
    protected readonly string m_descriptionSync;
    protected readonly string m_titleAsync;
    protected readonly string m_longTitleAsync;
    protected readonly string m_descriptionAsync;

    public CodeDebugCommand()
    {
      m_titleSync = Rhino.UI.Localization.LocalizeString("Debug", 608);
      m_longTitleSync = Rhino.UI.Localization.LocalizeString("Debug Script", 609);
      m_descriptionSync = Rhino.UI.Localization.LocalizeString("Debug active script", 610);
      m_titleAsync = Rhino.UI.Localization.LocalizeString("Debug (Async)", 611);
      m_longTitleAsync = Rhino.UI.Localization.LocalizeString("Debug Script (Async)", 612);
      m_descriptionAsync = Rhino.UI.Localization.LocalizeString("Debug active script asynchronously", 613);

      Shortcut = Eto.Forms.Keys.Shift | Eto.Forms.Keys.F5;
      Title = m_titleSync;
      LongTitle = m_longTitleSync;
      Description = m_descriptionSync;
      Keys = new ShortKeys(Shortcut);
    }

    /// <summary>
    /// The Id changes along with the texts, so the two modes appear as separate command identities.
    /// For example, m_isAsync true gives editor.debugCodeAsync and the "Debug (Async)" title.
    /// </summary>
    protected override void OnAsyncChanged()
    {
      Id = m_isAsync ? "editor.debugCodeAsync" : "editor.debugCode";
      Title = m_isAsync ? m_titleAsync : m_titleSync;
      LongTitle = m_isAsync ? m_longTitleAsync : m_longTitleSync;
      Description = m_isAsync ? m_descriptionAsync : m_descriptionSync;
    }

    /// <summary>
    /// Queues the action with AsyncInvoke instead of running it inline, so it executes later on the
    /// Eto application loop.
    /// </summary>
    protected override void InvokeAsyncEvent(System.Action action)
    {
      Application.Instance.AsyncInvoke(action);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Debugging Script", 614);
    }
  }
}
