// Stand-in for the older node editor's SDK: a parameter holding model object data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_ModelObject : GH_PersistentParam<GH_ObjectWrapper>
  {
    public Param_ModelObject() : base("Model Object", "Model Object", "Contains a collection of model objects", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("1c30cbca-3907-4e28-9003-b06352f5459c");
  }
}
