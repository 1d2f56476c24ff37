// Stand-in for the host scripting core (Rhino.Runtime.Code): helpers for serialized enum values.

namespace Rhino.Runtime.Code.Serialization;

public static class EnumExtensions
{
  /// <summary>The <see cref="EnumValueNameAttribute"/> name of the value, else its name.</summary>
  public static string GetValueName(this Enum value)
  {
    var field = value.GetType().GetField(value.ToString());
    var attr = field is null ? null : (EnumValueNameAttribute)Attribute.GetCustomAttribute(field, typeof(EnumValueNameAttribute));
    return attr?.Name ?? value.ToString();
  }
}
