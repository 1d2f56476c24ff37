// Stand-in for the host scripting core (Rhino.Runtime.Code): the .NET type of a script parameter.

namespace Rhino.Runtime.Code;

public class ParamType
{
  public static ParamType Any { get; } = new ParamType(typeof(object));

  public ParamType(Type type) { Type = type ?? typeof(object); }

  /// <summary>For types that find their <see cref="Type"/> later.</summary>
  protected ParamType() { }

  public virtual Type Type { get; }
  public string Name => Type.Name;
  public string FullName => Type.FullName;

  /// <summary>True when <paramref name="type"/> is a constructed <paramref name="genericType"/>.</summary>
  public static bool IsGenericType(Type type, Type genericType)
    => type is not null && type.IsGenericType && type.GetGenericTypeDefinition() == genericType;

  public override string ToString() => FullName;
}
