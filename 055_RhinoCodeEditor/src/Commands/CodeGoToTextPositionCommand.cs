/*
 * Localizes the go-to-line:column command and binds it to a keyboard shortcut. The CodeGoToCommand
 * base carries out the jump in the active script.
 */
namespace RhinoCodeEditor.Commands
{
  using Eto.Forms;
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.gotoCodeLine")]
  public class CodeGoToTextPositionCommand<TEditor> : CodeGoToCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// A property initializer runs before the constructor body, so Shortcut already holds Ctrl+G
    /// when the constructor wraps it in ShortKeys.
    /// </summary>
    public Keys Shortcut { get; } = Eto.Forms.Keys.Control | Eto.Forms.Keys.G;

    public CodeGoToTextPositionCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Go To Line:Column", 567);
      Description = Rhino.UI.Localization.LocalizeString("Go to line:column on active script", 568);
      Keys = new ShortKeys(Shortcut, false);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Going To Position", 569);
    }
  }
}
