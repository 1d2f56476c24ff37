using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Guid goo hint type.
  /// </summary>
  public sealed class GuidConverter :
    BaseHintWrapper<GH_GuidHint, Ghs.Param_Guid, System.Guid>
  {
    public GuidConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
