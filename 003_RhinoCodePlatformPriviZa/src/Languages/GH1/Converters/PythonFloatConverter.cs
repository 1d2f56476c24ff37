/*
 * Turns script data into a double for Python scripts after unwrapping goo: null passes through,
 * the listed numeric types widen, invariant-culture text parses, and everything else fails.
 */
using System;
using System.Globalization;

using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Casts data to a Python float (also from int).
  /// </summary>
  public sealed class PythonFloatConverter : ParamValueConverter, IGooConverter
  {
    public PythonFloatConverter()
      : base(new ParamConverterIdentity(new Guid("9a1c3e5b-7d2f-4b6a-8e0c-1f3d5b7a9c24"), "Python float", GHConfig.NameSpace), new ParamType(typeof(double)))
    {
      Category = "Python";
      Description = "Casts data to a Python float (also from int)";
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      if (data is IGH_Goo goo)
        data = goo.ScriptVariable();
      switch (data)
      {
        case null: target = null; return true;
        // Only these six types widen; a byte, uint or bool matches no case, so the cast fails.
        case double or float or int or long or short or decimal: target = Convert.ToDouble(data, CultureInfo.InvariantCulture); return true;
        // Unlike AnyDoubleConverter, there is no IConvertible fallback, so text that does not
        // parse fails.
        case string text when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed): target = parsed; return true;
      }
      target = null;
      return false;
    }
  }
}
