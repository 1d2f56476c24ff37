using System;

using Grasshopper.Kernel;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// A converter of the values of an older-editor parameter of kind <typeparamref name="TParam"/>, to values of a type.
  /// </summary>
  public abstract class BaseModelConverter<TParam> : ParamValueConverter
    where TParam : IGH_Param, new()
  {
    protected BaseModelConverter(ParamConverterIdentity identity, Type valueType, string category)
      : base(identity, new ParamType(valueType))
    {
      Category = category;
      Description = $"Converts \"{typeof(TParam).Name}\" data to \"{valueType.Name}\"";
      TypeName = valueType.Name;
    }

    /// <summary>A parameter of the converter's values.</summary>
    public IGH_Param CreateParameter() => new TParam();
  }
}
