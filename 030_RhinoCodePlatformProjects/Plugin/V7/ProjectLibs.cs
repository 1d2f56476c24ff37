using System.IO;
using System.Linq;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// The project's Python 2 libraries: the build packs each into a zip archive in the "libs" folder beside the
  /// plug-in, from where the scripts of the plug-in import them.
  /// </summary>
  static class ProjectLibs
  {
    public static string Folder => Path.Combine(Path.GetDirectoryName(typeof(ProjectLibs).Assembly.Location), "libs");

    /// <summary>
    /// <paramref name="searchPaths"/> (a Python engine's) with the project's libraries first.
    /// </summary>
    public static string[] AddTo(string[] searchPaths)
    {
      if (!Directory.Exists(Folder))
        return searchPaths;
      var libraries = Directory.GetFiles(Folder, "*.zip");
      return libraries.Concat(searchPaths.Except(libraries)).ToArray();
    }
  }
}
