/*
 * Specializes the shared unfold-regions command, which unfolds all marked regions in the active
 * script. It sets the localized title and description and supplies a localized message for
 * failures.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.unfoldAllRegions")]
  public class CodeUnfoldRegionsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeUnfoldRegionsCommand<TEditor> where TEditor : IEditor
  {
    public CodeUnfoldRegionsCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Unfold All Regions", 586);
      Description = Rhino.UI.Localization.LocalizeString("Unfold all marked regions in the active script", 587);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Unfolding Regions", 588);
    }
  }
}
