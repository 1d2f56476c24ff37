// Stand-in for the older node editor's SDK: a named undo record of one or more steps.
using System.Collections.Generic;

namespace Grasshopper.Kernel.Undo
{
  public class GH_UndoRecord
  {
    public GH_UndoRecord(string name, params IGH_UndoAction[] actions)
    {
      Name = name;
      Actions = new List<IGH_UndoAction>(actions);
    }

    public string Name { get; }
    public IList<IGH_UndoAction> Actions { get; }
  }
}
