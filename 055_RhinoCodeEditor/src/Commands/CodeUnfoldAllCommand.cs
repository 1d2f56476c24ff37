/*
 * Specializes the shared unfold-all command, which unfolds folded blocks at every level. It sets
 * the localized title and description and supplies a localized message for failures.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.unfoldAll")]
  public class CodeUnfoldAllCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CodeUnfoldAllCommand<TEditor> where TEditor : IEditor
  {
    public CodeUnfoldAllCommand()
    {
      Title = Rhino.UI.Localization.LocalizeString("Unfold All", 582);
      Description = Rhino.UI.Localization.LocalizeString("Unfold all folded blocks (All levels)", 583);
    }

    protected override string GetErrorMessage()
    {
      return Rhino.UI.Localization.LocalizeString("Error Unfolding Script", 584);
    }
  }
}
