using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the TextEntity goo hint type.
  /// </summary>
  public sealed class TextEntityConverter :
    BaseHintWrapper<GH_TextEntityHint, Ghs.Param_TextEntity, Rhino.Geometry.TextEntity>
  {
    public TextEntityConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
