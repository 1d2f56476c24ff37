/*
 * Gives the main editor an open-selected command: the base acts on whatever is selected, using
 * default add options fixed at construction. This subclass only supplies the localized title,
 * description and error text.
 */
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectOpenSelected")]
  public class ProjectOpenSelectedCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectOpenSelectedCommand<TEditor>
  where TEditor : IMainEditor
  {
    public ProjectOpenSelectedCommand() : base(AddOptions.Default()) {
      Title = Localization.LocalizeString("Open", 1195);
      Description = Localization.LocalizeString("Open script to edit", 1196);
    }
    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Opening Project Script", 1197);
  }
}
