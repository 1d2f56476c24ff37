using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// A converter that casts values with an older-editor type hint (<typeparamref name="THint"/>), whose parameter is a
  /// <typeparamref name="TParam"/> and whose values are <typeparamref name="T"/>. An empty id, name or description
  /// takes the hint's.
  /// </summary>
  public abstract class BaseHintWrapper<THint, TParam, T> : ParamValueConverter, IGH_TypeHint
    where THint : IGH_TypeHint, new()
    where TParam : IGH_Param, new()
  {
    readonly THint _hint = new THint();

    protected BaseHintWrapper(string category, Guid id, string name, string description)
      : base(new ParamConverterIdentity(id == Guid.Empty ? new THint().HintID : id, name ?? new THint().TypeName, "teltera.converter.gh1"), new ParamType(typeof(T)))
    {
      Category = category;
      Description = description ?? $"Casts data to \"{_hint.TypeName}\"";
      TypeName = _hint.TypeName;
    }

    public Guid HintID => _hint.HintID;

    /// <summary>A parameter of the converter's values.</summary>
    public IGH_Param CreateParameter() => new TParam();

    public bool Cast(object data, out object target) => Cast(ConvertDirection.Incoming, data, out target);

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      if (data is null)
      {
        target = null;
        return true;
      }
      return _hint.Cast(data, out target);
    }
  }
}
