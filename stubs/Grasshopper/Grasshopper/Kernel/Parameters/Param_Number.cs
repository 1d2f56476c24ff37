// Stand-in for the older node editor's SDK: a parameter holding numbers; an angle parameter can be
// switched to degrees by the user.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Number : GH_PersistentParam<GH_Number>
  {
    public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }

    // The id part 006 migrates the older editor's number parameter by (NumberParameterMigrator).
    public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");

    public bool AngleParameter { get; set; }

    /// <summary>
    /// Only an angle parameter reads its values as degrees.
    /// </summary>
    public bool UseDegrees
    {
      get => AngleParameter && m_useDegrees;
      set => m_useDegrees = value;
    }

    private bool m_useDegrees;
  }
}
