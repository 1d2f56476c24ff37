using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Interval goo hint type.
  /// </summary>
  public sealed class IntervalConverter :
    BaseHintWrapper<GH_IntervalHint, Ghs.Param_Interval, Rhino.Geometry.Interval>
  {
    public IntervalConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
