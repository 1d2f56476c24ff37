// Stand-in for the host scripting core (Rhino.Runtime.Code): creates ids for staged folders.

namespace Rhino.Runtime.Code.Storage;

public sealed class StagingArea
{
  /// <summary>A short id derived from <paramref name="path"/>.</summary>
  public string CreateUniqueId(string path) => StorageCharData.ComputeSignature(path).Substring(0, 8).ToLowerInvariant();

  /// <summary>The folder where the languages stage their libraries (under the core's directory).</summary>
  public StagingFolder LanguageLibraries => new StagingFolder(Path.Combine(RhinoCode.Directory, "libs"));
}
