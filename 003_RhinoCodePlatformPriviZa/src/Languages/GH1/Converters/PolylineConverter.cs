using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Polyline goo hint type.
  /// </summary>
  public sealed class PolylineConverter :
    BaseHintWrapper<GH_PolylineHint, Ghs.Param_Curve, Rhino.Geometry.Polyline>
  {
    public PolylineConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
