/*
 * Supplies the localized title, description and error text for folding every block in the active
 * script. The inherited base class carries out the fold and reads these values, so no state lives
 * here.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.foldAll")]
  public class CodeFoldAllCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeFoldAllCommand<TEditor> where TEditor : IEditor
  {
    public CodeFoldAllCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Fold All", 573);
      Description = Rhino.UI.Localization.LocalizeString("Fold all blocks in the active script", 574);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Folding Script", 575);
    }
  }
}
