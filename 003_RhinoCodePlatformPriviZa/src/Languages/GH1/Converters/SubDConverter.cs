using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the SubD goo hint type.
  /// </summary>
  public sealed class SubDConverter :
    BaseHintWrapper<GH_SubDHint, Ghs.Param_SubD, Rhino.Geometry.SubD>
  {
    public SubDConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
