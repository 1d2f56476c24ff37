// Stand-in for the host scripting core (Rhino.Runtime.Code): the name an enum value is serialized as.

namespace Rhino.Runtime.Code.Serialization;

[AttributeUsage(AttributeTargets.Field)]
public sealed class EnumValueNameAttribute : Attribute
{
  public EnumValueNameAttribute(string name) { Name = name; }

  public string Name { get; }
}
