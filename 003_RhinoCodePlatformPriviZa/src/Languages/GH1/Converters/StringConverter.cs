using Grasshopper.Kernel.Parameters.Hints;
using System;
using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the String goo hint type.
  /// </summary>
  public sealed class StringConverter :
    BaseHintWrapper<GH_StringHint_CS, Ghs.Param_String, string>
  {
    /// <summary>
    /// Same setup as the integer wrapper, differing only in the hint, parameter and value types.
    /// </summary>
    public StringConverter() :
      base("System", default(Guid), null, null)
    {
    }
  }
}
