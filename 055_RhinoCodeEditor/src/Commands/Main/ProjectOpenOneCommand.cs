/*
 * Adapts the shared open-one-code command so the main editor opens a single project script with
 * default add options. The two constructors differ only in forwarding an index to the base, and
 * both set the same localized title and description. The base asks for the error text when it
 * reports a failure.
 */
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectOpenOne")]
  public class ProjectOpenOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectOpenOneCodeCommand<TEditor>
  where TEditor : IMainEditor
  {
    public ProjectOpenOneCommand(TEditor editor, IProjectItem item): base(editor, AddOptions.Default(), item) {
      Title = Localization.LocalizeString("Open", 1195);
      Description = Localization.LocalizeString("Open script to edit", 1196);
    }
    public ProjectOpenOneCommand(TEditor editor, IProjectItem item, int index) : base(editor, AddOptions.Default(), item, index) {
      Title = Localization.LocalizeString("Open", 1195);
      Description = Localization.LocalizeString("Open script to edit", 1196);
    }
    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Opening Project Script", 1198);
  }
}
