/*
 * Defines a hidden editor command, bound to Ctrl+F5, that runs the script through the RunCommand
 * base without stopping at breakpoints. It keeps localized title and description pairs for
 * synchronous and asynchronous modes, and swaps between them whenever the base reports a mode
 * change.
 */
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;

using Eto.Forms;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.runNotDebugCode", CommandExposure.Hidden)]
  public class CodeRunNoDebugCommand<TEditor> : RunCommand<TEditor>, IKeyboardCommand
    where TEditor : IEditor
  {
    protected readonly string m_titleSync;
    protected readonly string m_descriptionSync;

    protected readonly string m_titleAsync;
    protected readonly string m_descriptionAsync;

    public Keys Shortcut {
      get;
    }

    public CodeRunNoDebugCommand()
    {
      m_titleSync = Localization.LocalizeString(
        "Run Without Debugging",
        615);

      m_descriptionSync = Localization.LocalizeString(
        "Run script without stopping at breakpoints",
        616);

      m_titleAsync = Localization.LocalizeString(
        "Run Without Debugging (Async)",
        617);

      m_descriptionAsync = Localization.LocalizeString(
        "Run script without stopping at breakpoints asynchronously",
        619);

      Shortcut = Eto.Forms.Keys.Control | Eto.Forms.Keys.F5;

      // The synchronous text is the starting state, and OnAsyncChanged replaces it once the async
      // flag changes.
      Title = m_titleSync;
      Description = m_descriptionSync;
    }

    protected override void OnAsyncChanged()
    {
      Title = m_isAsync ? m_titleAsync : m_titleSync;
      Description = m_isAsync ? m_descriptionAsync : m_descriptionSync;
    }

    /// <summary>
    /// Async work is handed to the Eto application's AsyncInvoke, which queues it onto the UI
    /// thread instead of running it inline.
    /// </summary>
    protected override void InvokeAsyncEvent(System.Action action) => Application.Instance.AsyncInvoke(action);
    protected override string GetErrorMessage() => Localization.LocalizeString("Error Running Script", 620);
  }
}
