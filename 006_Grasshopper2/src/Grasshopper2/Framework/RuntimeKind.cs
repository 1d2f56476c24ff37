namespace Grasshopper2.Framework
{
  /// <summary>
  /// The family of .NET runtimes an assembly was built for.
  /// </summary>
  internal enum RuntimeKind
  {
    Unknown,
    Framework,
    Core,
    Agnostic
  }
}
