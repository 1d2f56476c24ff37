using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Double goo hint type.
  /// </summary>
  public sealed class DoubleConverter :
    BaseHintWrapper<GH_DoubleHint_CS, Ghs.Param_Number, double>
  {
    public DoubleConverter() :
      base("System", default(Guid), null, null)
    {
    }
  }
}
