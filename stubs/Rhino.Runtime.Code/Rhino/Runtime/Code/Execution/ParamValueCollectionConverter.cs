// Stand-in for the host scripting core (Rhino.Runtime.Code): base of the converters of collections of parameter values.

namespace Rhino.Runtime.Code.Execution;

public abstract class ParamValueCollectionConverter : IParamValueMarshaller
{
  protected ParamValueCollectionConverter(ParamConverterIdentity id, ParamType targetType, ParamType elementType)
  {
    Id = id;
    TargetType = targetType;
    ElementType = elementType;
  }

  public ParamConverterIdentity Id { get; }
  public ParamType TargetType { get; }
  public ParamType ElementType { get; }
  string m_typeName;
  public string TypeName { get => m_typeName ?? TargetType?.Type?.Name ?? string.Empty; protected set => m_typeName = value; }
  public string Category { get; protected set; } = string.Empty;
  public string Description { get; protected set; } = string.Empty;

  public abstract bool Cast(ConvertDirection direction, object data, out object target);
}
