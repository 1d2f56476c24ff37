using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Complex goo hint type.
  /// </summary>
  public sealed class ComplexConverter :
    BaseHintWrapper<GH_ComplexHint, Ghs.Param_Complex, Grasshopper.Kernel.Types.Complex>
  {
    public ComplexConverter() :
      base("System", default(Guid), null, null)
    {
    }
  }
}
