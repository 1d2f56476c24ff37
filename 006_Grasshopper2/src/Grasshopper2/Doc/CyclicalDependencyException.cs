using System;
using System.IO;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Thrown when a cyclical file dependency is created.
  /// </summary>
  public sealed class CyclicalDependencyException : Exception
  {
    /// <summary>
    /// Instance Constructor.
    /// </summary>
    public CyclicalDependencyException(string fileA, string fileB)
      : base($"Cyclical file dependency detected involving at least '{Path.GetFileName(fileA)}' and '{Path.GetFileName(fileB)}'.")
    { }
  }
}
