/*
 * Turns script data into a double. Goo is first unwrapped to its script value; then null, parsable
 * text or any IConvertible is converted, and anything else fails.
 */
using System;
using System.Globalization;

using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Casts any data that is a number, or text of one, to a floating point number.
  /// </summary>
  public sealed class AnyDoubleConverter : ParamValueConverter, IGooConverter
  {
    public AnyDoubleConverter()
      : base(new ParamConverterIdentity(new Guid("0b6d2f55-52f2-4c8e-a3a4-73b9f4a1d2c3"), "Any Number", GHConfig.NameSpace), new ParamType(typeof(double)))
    {
      Category = "System";
      Description = "Casts any data that is a number, or text of one, to a floating point number";
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      if (data is IGH_Goo goo)
        data = goo.ScriptVariable();
      switch (data)
      {
        case null: target = null; return true;
        // Uses invariant culture with NumberStyles.Float, so "1.5e3" gives 1500 on any machine.
        case string text when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed): target = parsed; return true;
        // Text that TryParse rejects also lands here, because string is IConvertible. A
        // FormatException, an InvalidCastException (as from a DateTime) or an OverflowException
        // leaves the switch and the cast fails, while other exceptions propagate.
        case IConvertible convertible:
          try { target = convertible.ToDouble(CultureInfo.InvariantCulture); return true; }
          catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { break; }
      }
      target = null;
      return false;
    }
  }
}
