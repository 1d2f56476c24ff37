using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Integer goo hint type.
  /// </summary>
  public sealed class IntConverter :
    BaseHintWrapper<GH_IntegerHint_CS, Ghs.Param_Integer, int>
  {
    /// <summary>
    /// All settings come from the base wrapper; the empty Guid and the nulls are passed as they
    /// stand.
    /// </summary>
    public IntConverter() :
      base("System", default(Guid), null, null)
    {
    }
  }
}
