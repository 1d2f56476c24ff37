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
  public bool IsPrimitive => Type.IsPrimitive;

  /// <summary>The type's name as C# code writes it: keywords for built-in types, the short name where its namespace is
  /// imported (<paramref name="namespaces"/>), else the full name; generic arguments and arrays the same way.</summary>
  public string GetShortTypeName(IEnumerable<string> namespaces) => GetShortTypeName(Type, namespaces?.ToArray() ?? Array.Empty<string>());

  static string GetShortTypeName(Type type, string[] namespaces)
  {
    if (type.IsArray)
      return GetShortTypeName(type.GetElementType(), namespaces) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
    if (s_keywords.TryGetValue(type, out var keyword))
      return keyword;
    var name = type.Name;
    if (type.IsGenericType)
    {
      name = name.Substring(0, name.IndexOf('`') is var tick && tick >= 0 ? tick : name.Length);
      name += "<" + string.Join(", ", type.GetGenericArguments().Select(a => GetShortTypeName(a, namespaces))) + ">";
    }
    if (type.IsNested)
      return GetShortTypeName(type.DeclaringType, namespaces) + "." + name;
    return string.IsNullOrEmpty(type.Namespace) || namespaces.Contains(type.Namespace) ? name : type.Namespace + "." + name;
  }

  static readonly Dictionary<Type, string> s_keywords = new Dictionary<Type, string>
  {
    [typeof(object)] = "object", [typeof(string)] = "string", [typeof(bool)] = "bool", [typeof(char)] = "char",
    [typeof(byte)] = "byte", [typeof(sbyte)] = "sbyte", [typeof(short)] = "short", [typeof(ushort)] = "ushort",
    [typeof(int)] = "int", [typeof(uint)] = "uint", [typeof(long)] = "long", [typeof(ulong)] = "ulong",
    [typeof(float)] = "float", [typeof(double)] = "double", [typeof(decimal)] = "decimal",
  };

  /// <summary>True when <paramref name="type"/> is a constructed <paramref name="genericType"/>.</summary>
  public static bool IsGenericType(Type type, Type genericType)
    => type is not null && type.IsGenericType && type.GetGenericTypeDefinition() == genericType;

  public override string ToString() => FullName;
}
