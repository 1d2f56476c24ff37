/*
 * Exposes the editor's base-point pick as a command. It returns Cancel unless the editor exists
 * and is waiting for BasePoint, and otherwise returns the editor's PickInsertionPoint result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace BlockEdit.Commands
{
  [CommandStyle(Style.DoNotRepeat | Style.NotUndoable | (Style)32)]
  public class PickInsertionPoint : SubCommand
  {
    public PickInsertionPoint() : base(CommandToRun.BasePoint) { }
    public override string EnglishName => LOC.COMMANDNAME("BlockEditPickInsertionPoint");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return !IsOkayToRunCommand(doc, mode) ? Result.Cancel : GetEditor(doc).PickInsertionPoint(mode);
    }
  }
}
