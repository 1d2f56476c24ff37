using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Transform goo hint type.
  /// </summary>
  public sealed class TransformConverter :
    BaseHintWrapper<GH_TransformHint, Ghs.Param_Transform, Rhino.Geometry.Transform>
  {
    public TransformConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
