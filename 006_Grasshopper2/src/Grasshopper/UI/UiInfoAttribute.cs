using System;
using System.Linq;
using System.Reflection;

namespace Grasshopper.UI
{
  /// <summary>
  /// Represents a custom description for the associated entity.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public sealed class UiInfoAttribute : Attribute
  {
    /// <summary>
    /// Initialises a new instance of the <see cref="UiInfoAttribute"/> class.
    /// </summary>
    /// <param name="info">The metadata of the associated entity.</param>
    public UiInfoAttribute(string info)
    {
      // Null and empty text are both rejected, so a found attribute always yields non-empty text
      // and GetInfo's null means only "no attribute".
      if (string.IsNullOrEmpty(info)) { throw new ArgumentException(); }
      Info = info;
    }

    /// <summary>
    /// Gets the metadata of the associated entity.
    /// </summary>
    public string Info { get; }

    /// <summary>
    /// Gets metadata associated with a type, or null if no such metadata exists.
    /// </summary>
    /// <param name="type">The type to inspect.</param>
    /// <returns>The metadata found, or null.</returns>
    public static string GetInfo(Type type)
    {
      // AllowMultiple is false, so at most one attribute is found; the null check only guards the
      // loop, and inherited attributes are not searched by this overload.
      foreach (UiInfoAttribute info in type.GetCustomAttributes<UiInfoAttribute>()) { if (info != null) { return info.Info; } }
      return null;
    }
    /// <summary>
    /// Gets metadata associated with a field, or null if no such metadata exists.
    /// </summary>
    /// <param name="field">The field to inspect.</param>
    /// <returns>The metadata found, or null.</returns>
    public static string GetInfo(FieldInfo field)
    {
      // Same lookup as for types, applied to a field; null is returned when the field carries no
      // description.
      foreach (UiInfoAttribute info in field.GetCustomAttributes<UiInfoAttribute>()) { if (info != null) { return info.Info; } }
      return null;
    }
  }
}
