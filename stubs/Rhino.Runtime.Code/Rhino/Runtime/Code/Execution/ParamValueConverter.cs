// Stand-in for the host scripting core (Rhino.Runtime.Code): base of the converters of parameter values.

namespace Rhino.Runtime.Code.Execution;

public abstract class ParamValueConverter : IParamValueConverter
{
  protected ParamValueConverter(ParamConverterIdentity id, ParamType targetType)
  {
    Id = id;
    TargetType = targetType;
  }

  public ParamConverterIdentity Id { get; }
  public ParamType TargetType { get; protected set; }

  /// <summary>Passes on a value that already is of the target type.</summary>
  public virtual bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = data;
    return data is null || TargetType.Type.IsInstanceOfType(data);
  }
}
