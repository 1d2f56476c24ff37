using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Line goo hint type.
  /// </summary>
  public sealed class LineConverter :
    BaseHintWrapper<GH_LineHint, Ghs.Param_Line, Rhino.Geometry.Line>
  {
    public LineConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
