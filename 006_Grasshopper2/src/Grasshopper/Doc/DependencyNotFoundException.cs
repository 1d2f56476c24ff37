using System;
using System.IO;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Indicates that an invalid dependency data path has been defined.
  /// </summary>
  public sealed class DependencyNotFoundException : Exception
  {
    /// <summary>
    /// The message names the file without its folder, along with the missing data name.
    /// </summary>
    public DependencyNotFoundException(string file, string name)
      : base(string.Concat("The file '", Path.GetFileName(file), "' does not contain data which matches '", name, "'."))
    {
    }
  }
}
