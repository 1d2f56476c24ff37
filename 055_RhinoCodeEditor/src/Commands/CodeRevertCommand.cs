/*
 * Localizes the revert-to-last-saved command. The inherited base class restores the active script
 * and reads Title, Description and GetErrorMessage from this subclass.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.revertCode")]
  public class CodeRevertCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeRevertCommand<TEditor> where TEditor : IEditor
  {
    public CodeRevertCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Revert", 496);
      Description = Rhino.UI.Localization.LocalizeString("Revert active script to last saved", 497);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Reverting Script", 498);
    }
  }
}
