using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Color goo hint type.
  /// </summary>
  public sealed class ColorConverter :
    BaseHintWrapper<GH_ColorHint, Ghs.Param_Colour, System.Drawing.Color>
  {
    public ColorConverter() :
      base("System", default(Guid), null, null)
    {
    }
  }
}
