using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Arc goo hint type.
  /// </summary>
  public sealed class ArcConverter :
    BaseHintWrapper<GH_ArcHint, Ghs.Param_Arc, Rhino.Geometry.Arc>
  {
    public ArcConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
