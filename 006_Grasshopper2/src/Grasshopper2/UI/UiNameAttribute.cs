/*
 * Attaches a display name to a code element, using "unnamed" when the name is null or empty.
 */
using System;

namespace Grasshopper2.UI
{
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public sealed class UiNameAttribute : Attribute
  {
    public UiNameAttribute(string name)
    {
      if (string.IsNullOrEmpty(name))
        name = "unnamed";

      Name = name;
    }

    public string Name { get; }
  }
}
