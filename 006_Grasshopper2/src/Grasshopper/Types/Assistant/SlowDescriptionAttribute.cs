using System;


#nullable enable

namespace Grasshopper.Types.Assistant
{
  /// <summary>
  /// Tells Grasshopper to not procedurally evaluate <see cref="ITypeAssistant.DescribePrimary(Data.IPear)"/>
  /// and <see cref="ITypeAssistant.DescribeSecondary(Data.IPear)"/> for this type of data.
  /// Instead the descriptions will be evaluated lazily.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SlowDescriptionAttribute : Attribute
  {
  }
}
