/*
 * Exposes the editor's apply-changes action as a command. After SubCommand's check it hands off to
 * ApplyInPlaceEditItemChangesCommand; a failed check gives Cancel.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace BlockEdit.Commands
{
  /// <summary>
  /// Style.Transparent lets this run while another command is active, unlike the DoNotRepeat
  /// sub-commands beside it.
  /// </summary>
  [CommandStyle(Style.Transparent | Style.NotUndoable | (Style)32)]
  public class ApplyInPlaceEditItemChanges : SubCommand
  {
    public ApplyInPlaceEditItemChanges() : base(CommandToRun.ApplyInPlaceEditItemChanges) { }
    public override string EnglishName => LOC.COMMANDNAME("BlockEditApplyInPlaceEditItemChanges");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return !IsOkayToRunCommand(doc, mode) ? Result.Cancel : GetEditor(doc).ApplyInPlaceEditItemChangesCommand(mode);
    }
  }
}
