using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Plane goo hint type.
  /// </summary>
  public sealed class PlaneConverter :
    BaseHintWrapper<GH_PlaneHint, Ghs.Param_Plane, Rhino.Geometry.Plane>
  {
    public PlaneConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
