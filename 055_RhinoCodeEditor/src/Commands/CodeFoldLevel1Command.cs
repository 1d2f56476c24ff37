/*
 * Localizes the command that, by its text, folds the active script down to its function and type
 * definitions. The inherited base class does the folding and calls GetErrorMessage whenever it
 * needs its error wording.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.foldLevel1")]
  public class CodeFoldLevel1Command<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeFoldLevel1Command<TEditor> where TEditor : IEditor
  {
    public CodeFoldLevel1Command()
    {
      Title = Rhino.UI.Localization.LocalizeString("Fold Definitions (Level 1)", 570);
      Description = Rhino.UI.Localization.LocalizeString("Fold script to function and type definitions (Level 1)", 571);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Folding Level 1", 572);
    }
  }
}
