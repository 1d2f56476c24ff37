using System;

namespace GrasshopperIO
{
  /// <summary>
  /// The node-editor API level an assembly is written for (Analysis/BoxEdges.cs marks this assembly as a level 2 library).
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  internal sealed class ApiLevelAttribute : Attribute
  {
    public ApiLevelAttribute(int level) { Level = level; }
    public int Level { get; }
  }
}
