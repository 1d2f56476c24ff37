/*
 * Attaches a description text to a code element and reads it back through reflection, substituting
 * a fixed placeholder when the text is null or empty.
 */
using System;
using System.Reflection;

namespace Grasshopper2.UI
{
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public sealed class UiInfoAttribute : Attribute
  {
    public UiInfoAttribute(string info)
    {
      if (string.IsNullOrEmpty(info))
        info = "(No further information available)";

      Info = info;
    }

    public string Info { get; }

    /// <summary>
    /// Returns the Info of the first UiInfoAttribute found, or null when there is none. The field
    /// overload works the same way.
    /// </summary>
    public static string GetInfo(Type type)
    {
      foreach (UiInfoAttribute attribute in type.GetCustomAttributes<UiInfoAttribute>())
      {
        if (attribute is null)
          continue;

        return attribute.Info;
      }

      return null;
    }

    public static string GetInfo(FieldInfo field)
    {
      foreach (UiInfoAttribute attribute in field.GetCustomAttributes<UiInfoAttribute>())
      {
        if (attribute is null)
          continue;

        return attribute.Info;
      }

      return null;
    }
  }
}
