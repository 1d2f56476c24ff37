using System;
using System.IO;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Thrown when a file dependency is not found.
  /// </summary>
  public sealed class DependencyNotFoundException : Exception
  {
    /// <summary>
    /// Instance Constructor.
    /// </summary>
    public DependencyNotFoundException(string file, string name)
      : base($"The file '{Path.GetFileName(file)}' does not contain data which matches '{name}'.")
    { }
  }
}
