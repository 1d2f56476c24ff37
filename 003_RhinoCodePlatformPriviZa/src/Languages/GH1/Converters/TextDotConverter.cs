using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the TextDot goo hint type.
  /// </summary>
  public sealed class TextDotConverter :
    BaseHintWrapper<GH_TextDotHint, Ghs.Param_TextDot, Rhino.Geometry.TextDot>
  {
    public TextDotConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
