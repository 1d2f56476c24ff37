/*
 * Adapts the shared run-one command so the main editor can run a single project script. Its only
 * constructor binds an editor and an item, and the subclass supplies the localized title,
 * description and error text.
 */
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectRunOne")]
  public class ProjectRunOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectRunOneCommand<TEditor>
  where TEditor : IMainEditor
  {
    public ProjectRunOneCommand(TEditor editor, IProjectItem item) : base(editor, item) {
      Title = Localization.LocalizeString("Run", 1206);
      Description = Localization.LocalizeString("Run selected script", 1207);
    }
    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Running Project Script", 1208);
  }
}
