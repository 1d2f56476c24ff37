// Stand-in for the older node editor's SDK: a parameter holding complex data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Complex : GH_PersistentParam<GH_ObjectWrapper>
  {
    public Param_Complex() : base("Complex", "Complex", "Contains a collection of complex numbers", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("2705ef18-7953-5234-ae79-8212fc7ffc2e");
  }
}
