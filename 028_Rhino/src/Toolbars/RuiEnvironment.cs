using System.IO;
using Toolbars;

namespace Rhino.UI
{
  /// <summary>The open toolbar files and macro libraries of the session.</summary>
  static class RuiEnvironment
  {
    public static RuiFileCollection FileCollection { get; } = new RuiFileCollection(false);

    public static RuiFileCollection LibraryFileCollection { get; } = new RuiFileCollection(true);

    /// <summary>Where a file with no folder is saved first.</summary>
    public static string TempFolder => Path.GetTempPath();
  }
}
