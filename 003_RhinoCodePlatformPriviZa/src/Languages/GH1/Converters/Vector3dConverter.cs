using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Vector3d goo hint type.
  /// </summary>
  public sealed class Vector3dConverter :
    BaseHintWrapper<GH_Vector3dHint, Ghs.Param_Vector, Rhino.Geometry.Vector3d>
  {
    public Vector3dConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
