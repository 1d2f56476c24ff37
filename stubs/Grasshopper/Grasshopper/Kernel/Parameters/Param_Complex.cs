// Stand-in for the older node editor's SDK: a parameter holding complex data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Complex : GH_PersistentParam<GH_ObjectWrapper>
  {
    public Param_Complex() : base("Complex", "Complex", "Contains a collection of complex numbers", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("476c0cf8-bc3c-4f1c-a61a-6e91e1f8b91e");
  }
}
