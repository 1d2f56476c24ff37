// Stand-in for the host scripting core (Rhino.Runtime.Code): library files (assemblies) a script can reference by path.
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Environments;

public static class LibraryFile
{
  /// <summary>Filters for picking library files in open dialogs.</summary>
  public static IEnumerable<IStorageFilter> LibraryFileStorageFilters { get; } = new IStorageFilter[]
  {
    new StorageExtensionFilter("Library Files (.dll)", "dll"),
  };
}
