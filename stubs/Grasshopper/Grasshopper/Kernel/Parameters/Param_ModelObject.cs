// Stand-in for the older node editor's SDK: a parameter holding model object data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_ModelObject : GH_PersistentParam<GH_ObjectWrapper>
  {
    public Param_ModelObject() : base("Model Object", "Model Object", "Contains a collection of model objects", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("b0063b26-6743-56d4-98f8-22fb13258327");
  }
}
