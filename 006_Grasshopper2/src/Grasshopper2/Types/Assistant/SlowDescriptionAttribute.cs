using System;

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// Provides the ability to add a SlowDescription to the message source of the Assistant.
  /// </summary>
  [AttributeUsage(System.AttributeTargets.Class)]
  public sealed class SlowDescriptionAttribute : Attribute
  {
    /// <summary>
    /// A marker with no data; only its presence on a class matters.
    /// </summary>
    public SlowDescriptionAttribute() { }
  }
}
