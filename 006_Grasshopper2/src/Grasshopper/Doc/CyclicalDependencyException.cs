using System;
using System.IO;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Indicates that an invalid dependency order has been defined.
  /// </summary>
  public sealed class CyclicalDependencyException : Exception
  {
    /// <summary>
    /// Only file names appear in the message; folder paths are removed.
    /// </summary>
    public CyclicalDependencyException(string fileA, string fileB)
      : base(string.Concat("Cyclical file dependency detected involving at least '", Path.GetFileName(fileA), "' and '", Path.GetFileName(fileB), "'."))
    {
    }
  }
}
