// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of the staging area.

namespace Rhino.Runtime.Code.Storage;

public sealed class StagingFolder
{
  public StagingFolder(string directory) { Directory = directory; }

  /// <summary>The full path of the folder.</summary>
  public string Directory { get; }
}
