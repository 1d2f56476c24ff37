using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Box goo hint type.
  /// </summary>
  public sealed class BoxConverter :
    BaseHintWrapper<GH_BoxHint, Ghs.Param_Box, Rhino.Geometry.Box>
  {
    public BoxConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
