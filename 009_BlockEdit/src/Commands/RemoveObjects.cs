/*
 * Exposes the editor's remove-objects action as a command. It returns Cancel unless SubCommand's
 * check passes, and otherwise returns the result of RemoveObjects.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace BlockEdit.Commands
{
  [CommandStyle(Style.DoNotRepeat | Style.NotUndoable | (Style)32)]
  public class RemoveObjects : SubCommand
  {
    public RemoveObjects() : base(CommandToRun.RemoveObject) { }
    public override string EnglishName => LOC.COMMANDNAME("BlockEditRemoveObjects");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return !IsOkayToRunCommand(doc, mode) ? Result.Cancel : GetEditor(doc).RemoveObjects(mode);
    }
  }
}
