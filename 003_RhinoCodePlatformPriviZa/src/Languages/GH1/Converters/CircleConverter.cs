using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Circle goo hint type.
  /// </summary>
  public sealed class CircleConverter :
    BaseHintWrapper<GH_CircleHint, Ghs.Param_Circle, Rhino.Geometry.Circle>
  {
    public CircleConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
