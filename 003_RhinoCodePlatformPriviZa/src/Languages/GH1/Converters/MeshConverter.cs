using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Mesh goo hint type.
  /// </summary>
  public sealed class MeshConverter :
    BaseHintWrapper<GH_MeshHint, Ghs.Param_Mesh, Rhino.Geometry.Mesh>
  {
    public MeshConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
