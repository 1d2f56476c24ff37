using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Boolean goo hint type.
  /// </summary>
  public sealed class BooleanConverter :
    BaseHintWrapper<GH_BooleanHint_CS, Ghs.Param_Boolean, bool>
  {
    public BooleanConverter() :
      base("System", default(Guid), null, null)
    {
    }
  }
}
