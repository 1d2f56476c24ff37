using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Surface goo hint type.
  /// </summary>
  public sealed class SurfaceConverter :
    BaseHintWrapper<GH_SurfaceHint, Ghs.Param_Surface, Rhino.Geometry.Surface>
  {
    public SurfaceConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
