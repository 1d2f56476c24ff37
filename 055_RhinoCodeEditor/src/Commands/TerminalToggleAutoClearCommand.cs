/*
 * Toggle for clearing the terminal before each run. It keeps four localized strings and swaps its
 * title and description to describe the action a click would take.
 */
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to toggle auto clearing terminal before each run
  // </summary>
  [CommandIdentity("editor.clearTermOnRun")]
  public class TerminalToggleAutoClearCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TerminalToggleAutoClearCommand<TEditor> where TEditor : IEditor
  {
    protected string m_titleAutoClear;
    protected string m_titleOff;
    protected string m_descAutoClear;
    protected string m_descOff;

    public TerminalToggleAutoClearCommand()
    {
      m_titleAutoClear = Localization.LocalizeString("Enable Auto Clear Terminal", 1390);
      m_titleOff = Localization.LocalizeString("Disable Auto Clear Terminal", 1391);
      m_descAutoClear = Localization.LocalizeString("Keeping terminal contents. Click to enable auto-clearing before each run.", 1392);
      m_descOff = Localization.LocalizeString("Auto-clearing terminal before each run. Click to disable.", 1393);
      // Starts with the disable wording, which matches auto-clear being on, until OnModeChanged
      // reads the real setting.
      Title = m_titleOff;
      Description = m_descOff;
    }

    protected override void OnModeChanged()
    {
      base.OnModeChanged();
      bool value = m_editor.Codes.AutoClearTerminal;
      // The label names the opposite of the current state: with AutoClearTerminal true the command
      // offers Disable, and with false it offers Enable.
      Title = value ? m_titleOff : m_titleAutoClear;
      Description = value ? m_descOff : m_descAutoClear;
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Auto Clear Terminal", 727);
  }
}
