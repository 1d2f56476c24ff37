// Stand-in for the host SDK: Rhino.Commands.SelCommand, the base of the "Sel..." commands. Running it
// selects every selectable object of the document that the command's SelFilter passes.
using Rhino.DocObjects;

namespace Rhino.Commands
{
  public abstract class SelCommand : Command
  {
    protected abstract bool SelFilter(RhinoObject rhObj);

    protected sealed override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      int count = 0;
      foreach (var obj in doc.Objects)
      {
        if (obj.IsSelectable() && obj.IsSelected(false) == 0 && SelFilter(obj) && obj.Select(true) > 0)
          count++;
      }
      RhinoApp.WriteLine(count == 1 ? "1 object added to selection." : $"{count} objects added to selection.");
      return Result.Success;
    }
  }
}
