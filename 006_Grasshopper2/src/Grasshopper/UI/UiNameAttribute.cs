using System;
using GrasshopperIO;

namespace Grasshopper.UI
{
  /// <summary>
  /// Represents a custom display name for the associated entity.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public sealed class UiNameAttribute : Attribute
  {
    /// <summary>
    /// Initialises a new instance of the <see cref="UiNameAttribute"/> class.
    /// </summary>
    /// <param name="name">The display name of the associated entity.</param>
    public UiNameAttribute(string name)
    {
      // Null and empty names are both rejected, so Name is never null or empty once the attribute
      // exists.
      if (string.IsNullOrEmpty(name)) { throw new ArgumentException(); }
      Name = name;
    }

    /// <summary>
    /// Gets the display name of the associated entity.
    /// </summary>
    public string Name { get; }
  }
}
