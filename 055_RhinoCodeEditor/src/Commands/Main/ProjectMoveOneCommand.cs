/*
 * Defines two main-editor commands that reorder a project item by one step. Both build on the
 * shared move-one base and differ in the third constructor argument, their command identities and
 * their localized text. The parameterless constructors set only the title and description, while
 * the constructors taking an editor and an item bind them for the base to act on. Both report the
 * same error wording.
 */
using Rhino.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.projectMoveUpOne")]
  public class ProjectMoveUpOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectMoveOneCommand<TEditor>
  where TEditor : IMainEditor
  {
    public ProjectMoveUpOneCommand() {
      Title = Localization.LocalizeString("Move ↑", 1482);
      Description = Localization.LocalizeString("Move selected command up the order. This affects order of commands on toolbar.", 1483);
    }
    /// <summary>
    /// Passes 0 as the move argument, where the down command passes Operation.Demote; the base
    /// decides what each value does.
    /// </summary>
    public ProjectMoveUpOneCommand(TEditor editor, IProjectItem item) : base(editor, item, 0) {
      Title = Localization.LocalizeString("Move ↑", 1484);
      Description = Localization.LocalizeString("Move selected command up the order. This affects order of commands on toolbar.", 1485);
    }
    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Moving Project Command", 1486);
  }

  [CommandIdentity("editor.projectMoveDownOne")]
  public class ProjectMoveDownOneCommand<TEditor> :
    Rhino.Runtime.Code.Editor.Commands.ProjectMoveOneCommand<TEditor>
  where TEditor : IMainEditor
  {
    public ProjectMoveDownOneCommand() {
      Title = Localization.LocalizeString("Move ↓", 1487);
      Description = Localization.LocalizeString("Move selected command down the order. This affects order of commands on toolbar.", 1488);
    }
    /// <summary>
    /// Operation.Demote is the only argument separating this command's behavior from the up
    /// command, since both share the same base.
    /// </summary>
    public ProjectMoveDownOneCommand(TEditor editor, IProjectItem item) : base(editor, item, Operation.Demote) {
      Title = Localization.LocalizeString("Move ↓", 1489);
      Description = Localization.LocalizeString("Move selected command down the order. This affects order of commands on toolbar.", 1490);
    }
    protected override string GetErrorMessage() =>
      Localization.LocalizeString("Error Moving Project Command", 1491);
  }
}
