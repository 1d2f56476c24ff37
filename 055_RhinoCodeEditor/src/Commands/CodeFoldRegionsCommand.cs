/*
 * Supplies the localized labels for folding all marked regions in the active script. The inherited
 * base class performs the fold and reads Title, Description and GetErrorMessage from this
 * subclass.
 */
namespace RhinoCodeEditor.Commands
{
  using Rhino.Runtime.Code.Editor.Commands;
  using RhinoCodeEditor.Aspects;

  [CommandIdentity("editor.foldAllRegions")]
  public class CodeFoldRegionsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeFoldRegionsCommand<TEditor> where TEditor : IEditor
  {
    public CodeFoldRegionsCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Fold All Regions", 576);
      Description = Rhino.UI.Localization.LocalizeString("Fold all marked regions in the active script", 577);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Folding Regions", 578);
    }
  }
}
