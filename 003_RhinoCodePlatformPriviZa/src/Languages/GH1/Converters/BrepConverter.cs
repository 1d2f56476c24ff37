using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Brep goo hint type.
  /// </summary>
  public sealed class BrepConverter :
    BaseHintWrapper<GH_BrepHint, Ghs.Param_Brep, Rhino.Geometry.Brep>
  {
    public BrepConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
