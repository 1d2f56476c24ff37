// Stand-in for the older node editor's SDK: a parameter holding lines.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Line : GH_PersistentParam<GH_Line>
  {
    public Param_Line() : base("Line", "Line", "Contains a collection of lines", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("8529dbdf-9b6f-42e9-8e1f-c7a2bde56a70");
  }
}
