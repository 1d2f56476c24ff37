using System;
using System.Globalization;

using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Casts data to a Python string (str).
  /// </summary>
  public sealed class PythonStringConverter : ParamValueConverter, IGooConverter
  {
    public PythonStringConverter()
      : base(new ParamConverterIdentity(new Guid("5f9d7a4e-2b31-4e6c-9d1a-8c7e6b5a4f32"), "Python str", GHConfig.NameSpace), new ParamType(typeof(string)))
    {
      Category = "Python";
      Description = "Casts data to a Python string (str)";
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      if (data is IGH_Goo goo)
        data = goo.ScriptVariable();
      target = data is null ? null : Convert.ToString(data, CultureInfo.InvariantCulture);
      return true;
    }

    /// <summary>
    /// The .NET type name a Python type annotation stands for ("str" is "string"); false for other names.
    /// </summary>
    public static bool TryConvertTypeName(string typeName, out string unpacked)
    {
      unpacked = typeName?.Trim() == "str" ? "string" : null;
      return unpacked is not null;
    }
  }
}
