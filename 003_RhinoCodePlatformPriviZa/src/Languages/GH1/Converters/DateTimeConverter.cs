using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the DateTime goo hint type.
  /// </summary>
  public sealed class DateTimeConverter :
    BaseHintWrapper<GH_DateTimeHint, Ghs.Param_GenericObject, System.DateTime>
  {
    public DateTimeConverter() :
      base("System", default(Guid), null, null)
    {
    }
  }
}
