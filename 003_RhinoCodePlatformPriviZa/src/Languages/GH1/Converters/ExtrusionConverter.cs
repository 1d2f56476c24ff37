using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Extrusion goo hint type.
  /// </summary>
  public sealed class ExtrusionConverter :
    BaseHintWrapper<GH_ExtrusionHint, Ghs.Param_Extrusion, Rhino.Geometry.Extrusion>
  {
    public ExtrusionConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
