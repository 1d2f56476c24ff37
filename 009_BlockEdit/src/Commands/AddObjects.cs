/*
 * Exposes the editor's add-objects action as a Rhino command. It returns Cancel unless
 * SubCommand's check passes, and otherwise returns the editor's AddObjects result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace BlockEdit.Commands
{
  [CommandStyle(Style.DoNotRepeat | Style.NotUndoable | (Style)32)]
  public class AddObjects : SubCommand
  {
    public AddObjects() : base(CommandToRun.AddObject) { }
    public override string EnglishName => LOC.COMMANDNAME("BlockEditAddObjects");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return !IsOkayToRunCommand(doc, mode) ? Result.Cancel : GetEditor(doc).AddObjects(mode);
    }
  }
}
