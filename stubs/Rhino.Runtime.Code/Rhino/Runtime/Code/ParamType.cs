// Stand-in for the host scripting core (Rhino.Runtime.Code): the .NET type of a script parameter.

namespace Rhino.Runtime.Code;

public class ParamType
{
  public static ParamType Any { get; } = new ParamType(typeof(object));

  public ParamType(Type type) { Type = type ?? typeof(object); }

  /// <summary>The type made from the generic definition <paramref name="genericDefinition"/> with <paramref name="arguments"/>, such as DataTree&lt;Curve&gt;.</summary>
  public static ParamType GenericFrom(Type genericDefinition, params Type[] arguments) => new ParamType(genericDefinition.MakeGenericType(arguments));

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

  /// <summary>The value a parameter of this type has when it is given none: default(T).</summary>
  public object DefaultValue => Type.IsValueType && Type != typeof(void) ? Activator.CreateInstance(Type) : null;

  /// <summary>The type's name as code writes it: short (keywords, no namespaces) or full (namespaces, generic arguments).</summary>
  public static string GetTypeRepr(Type type, bool shortName)
  {
    if (shortName)
      return type.IsGenericParameter ? type.Name : GetShortTypeName(type, AllNamespaces(type).ToArray());
    if (type.IsArray)
      return GetTypeRepr(type.GetElementType(), false) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
    if (!type.IsGenericType)
      return type.FullName ?? type.Name;
    var name = type.GetGenericTypeDefinition().FullName ?? type.Name;
    name = name.Substring(0, name.IndexOf('`') is var tick && tick >= 0 ? tick : name.Length);
    return name + "<" + string.Join(", ", type.GetGenericArguments().Select(a => GetTypeRepr(a, false))) + ">";
  }

  static IEnumerable<string> AllNamespaces(Type type)
  {
    for (var t = type; t is not null; t = t.IsArray ? t.GetElementType() : null)
    {
      yield return t.Namespace;
      if (t.IsGenericType)
        foreach (var a in t.GetGenericArguments().SelectMany(AllNamespaces))
          yield return a;
    }
  }

  /// <summary>Finds a primitive type (or string) by its full name, e.g. "System.Int32".</summary>
  public static bool TryGetPrimitiveType(string fullName, out ParamType paramType)
  {
    var type = Type.GetType(fullName ?? string.Empty, false);
    paramType = type is not null && (type.IsPrimitive || type == typeof(string)) ? new ParamType(type) : null;
    return paramType is not null;
  }

  /// <summary>Finds a type by its name: a C# keyword, a full name in a loaded assembly, or a name in the System namespace.</summary>
  public static bool TryGetType(string name, out ParamType paramType)
  {
    paramType = null;
    if (string.IsNullOrWhiteSpace(name))
      return false;
    var type = s_keywords.FirstOrDefault(k => k.Value == name).Key ?? FindType(name) ?? FindType("System." + name);
    paramType = type is null ? null : new ParamType(type);
    return paramType is not null;
  }

  /// <summary>Finds a type by its name in one of <paramref name="namespaces"/>.</summary>
  public static bool TryGetType(IEnumerable<string> namespaces, string name, out ParamType paramType)
  {
    var type = (namespaces ?? Enumerable.Empty<string>()).Select(ns => FindType(ns + "." + name)).FirstOrDefault(t => t is not null);
    paramType = type is null ? null : new ParamType(type);
    return paramType is not null;
  }

  static Type FindType(string fullName)
    => Type.GetType(fullName, false)
       ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t is not null);

  public override string ToString() => FullName;
}
