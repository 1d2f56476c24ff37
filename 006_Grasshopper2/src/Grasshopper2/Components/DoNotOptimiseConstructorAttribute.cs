using System;

namespace Grasshopper2.Components
{
  /// <summary>Attribute to signal that Components of this type, should never participate in constructor optimisation.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class DoNotOptimiseConstructorAttribute : Attribute
  {
    /// <summary>Determines if this attribute has been attached to a given component type.</summary>
    /// <param name="type">Some component type.</param>
    public static bool IsAttached(Type type)
    {
      // Inherited attributes count too, so a subclass of a marked component type is also excluded
      // from constructor optimisation.
      object[]? attr = type.GetCustomAttributes(typeof(DoNotOptimiseConstructorAttribute), true);
      if (attr == null) return false;
      if (attr.Length == 0) return false;
      return true;
    }
  }
}
