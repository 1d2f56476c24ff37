using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Rectangle3d goo hint type.
  /// </summary>
  public sealed class Rectangle3dConverter :
    BaseHintWrapper<GH_Rectangle3dHint, Ghs.Param_Rectangle, Rhino.Geometry.Rectangle3d>
  {
    public Rectangle3dConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
