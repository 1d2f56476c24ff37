// Stand-in for the older node editor's SDK: a parameter holding geometry of any kind.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Geometry : GH_Param<IGH_GeometricGoo>
  {
    public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry", GH_ParamAccess.item) { }

    public override Guid ComponentGuid => new Guid("a910c9bd-e642-4d6e-a9ed-36c2c55c0239");

    protected override IGH_GeometricGoo PreferredCast(object data) => GH_Convert.ToGeometricGoo(data);
  }
}
