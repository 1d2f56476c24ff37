using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Leader goo hint type.
  /// </summary>
  public sealed class LeaderConverter :
    BaseHintWrapper<GH_LeaderHint, Ghs.Param_Leader, Rhino.Geometry.Leader>
  {
    public LeaderConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
