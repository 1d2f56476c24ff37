using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Hatch goo hint type.
  /// </summary>
  public sealed class HatchConverter :
    BaseHintWrapper<GH_HatchHint, Ghs.Param_Hatch, Rhino.Geometry.Hatch>
  {
    public HatchConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
