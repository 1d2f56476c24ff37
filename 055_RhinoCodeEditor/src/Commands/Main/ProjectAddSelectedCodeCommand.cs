using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// Editor-side wrapper over the runtime command; it supplies only localized labels and the error
  /// text.
  /// </summary>
  [CommandIdentity("editor.projectAddCode", CommandExposure.Hidden)]
  public class ProjectAddSelectedCodeCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectAddSelectedCodeCommand<TEditor> 
    where TEditor : IMainEditor
  {
    public ProjectAddSelectedCodeCommand() : base()
    {
      Title = Localization.LocalizeString("Add To Project", 1128);
      Description = Localization.LocalizeString("Add script to active project", 1129);
    }

    /// <summary>
    /// Shown when adding the selected script to the active project fails.
    /// </summary>
    protected override string GetErrorMessage() => 
      Localization.LocalizeString("Error Adding Project Script", 1130);
  }

}
