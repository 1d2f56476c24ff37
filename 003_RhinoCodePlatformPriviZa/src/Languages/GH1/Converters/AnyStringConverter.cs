/*
 * Turns any script data into invariant-culture text after unwrapping goo to its script value; the
 * direction is ignored.
 */
using System;
using System.Globalization;

using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Casts any data to its text.
  /// </summary>
  public sealed class AnyStringConverter : ParamValueConverter, IGooConverter
  {
    public AnyStringConverter()
      : base(new ParamConverterIdentity(new Guid("e8a2b8f1-6f0b-4b53-9f1e-2c6b1b0a7f11"), "Any String", GHConfig.NameSpace), new ParamType(typeof(string)))
    {
      Category = "System";
      Description = "Casts any data to its text";
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      if (data is IGH_Goo goo)
        data = goo.ScriptVariable();
      // Null stays null rather than becoming empty text, and 1.5 becomes "1.5" whatever the
      // current culture.
      target = data is null ? null : Convert.ToString(data, CultureInfo.InvariantCulture);
      // Every input, null included, counts as cast.
      return true;
    }
  }
}
