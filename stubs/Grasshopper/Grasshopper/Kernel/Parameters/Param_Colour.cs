// Stand-in for the older node editor's SDK: a parameter holding colours.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Colour : GH_PersistentParam<GH_Colour>
  {
    public Param_Colour() : base("Colour", "Colour", "Contains a collection of colours", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("ec2ede09-d7bd-4107-ad7d-63cefd00af31");
  }
}
