using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Curve goo hint type.
  /// </summary>
  public sealed class CurveConverter :
    BaseHintWrapper<GH_CurveHint, Ghs.Param_Curve, Rhino.Geometry.Curve>
  {
    public CurveConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
