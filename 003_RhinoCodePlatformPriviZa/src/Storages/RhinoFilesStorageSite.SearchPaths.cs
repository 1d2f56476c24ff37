/*
 * Yields Rhino's file search paths, each with its trailing path separator trimmed.
 */
using System.Collections.Generic;
using Rhino.ApplicationSettings;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodePlatform.PriviZa.Storages
{
  public sealed class RhinoFilesStorageSite : FileStorageSite
  {
    /// <summary>
    /// Settings are read on first iteration, not when this is called.
    /// </summary>
    static IEnumerable<string> GetSearchPaths()
    {
      var searchPaths = FileSettings.GetSearchPaths();
      for (int i = 0; i < searchPaths.Length; i++)
      {
        var entry = searchPaths[i];
        yield return entry.TrimEndingPathSeparator();
      }
    }
  }
}
