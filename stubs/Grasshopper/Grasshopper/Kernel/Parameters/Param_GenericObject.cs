// Stand-in for the older node editor's SDK: a parameter holding data of any kind; plain values are
// wrapped in the data item for their kind.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
  {
    public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");

    protected override IGH_Goo PreferredCast(object data) => GH_Convert.ToGoo(data);
  }
}
