// Stand-in for the older node editor's SDK: a parameter holding numbers; an angle parameter can be
// switched to degrees by the user.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Number : GH_PersistentParam<GH_Number>
  {
    public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("582bcf1d-ad57-4cf0-875a-9ea017124f4a");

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
