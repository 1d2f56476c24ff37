using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the UVInterval goo hint type.
  /// </summary>
  public sealed class UVIntervalConverter :
    BaseHintWrapper<GH_UVIntervalHint, Ghs.Param_Interval2D, Rhino.Geometry.UVInterval>
  {
    public UVIntervalConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
