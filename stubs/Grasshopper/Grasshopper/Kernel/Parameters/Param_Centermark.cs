// Stand-in for the older node editor's SDK: a parameter holding centermark data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Centermark : GH_PersistentParam<GH_Centermark>
  {
    public Param_Centermark() : base("Centermark", "Centermark", "Contains a collection of center marks", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("e36133ec-8b11-5b63-8f0d-782acce87bb1");
  }
}
