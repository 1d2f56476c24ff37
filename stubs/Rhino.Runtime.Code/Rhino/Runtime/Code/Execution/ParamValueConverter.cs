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

  string m_typeName;
  public string TypeName { get => m_typeName ?? TargetType?.Type?.Name ?? string.Empty; protected set => m_typeName = value; }
  public string Category { get; protected set; } = string.Empty;
  public string Description { get; protected set; } = string.Empty;
  /// <summary>The image the editor shows beside the converter.</summary>
  public Rhino.Runtime.Code.Display.ImageSet Image { get; protected set; }

  /// <summary>Passes on a value that already is of the target type.</summary>
  public virtual bool Cast(ConvertDirection direction, object data, out object target)
  {
    target = data;
    return data is null || TargetType.Type.IsInstanceOfType(data);
  }
}
