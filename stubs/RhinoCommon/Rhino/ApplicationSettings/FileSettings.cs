// Stand-in for the host SDK: Rhino.ApplicationSettings.FileSettings, the host's file locations, in memory.
using System.Collections.Generic;
using System.IO;

namespace Rhino.ApplicationSettings
{
  public static class FileSettings
  {
    static readonly List<string> g_search_paths = new List<string>();
    static readonly List<string> g_recent_files = new List<string>();

    public static string TemplateFile { get; set; } = string.Empty;
    public static string TemplateFolder { get; set; } = Path.Combine(RhinoApp.GetDataDirectory(false, false), "Templates");

    public static string GetDataFolder(bool currentUser) => RhinoApp.GetDataDirectory(currentUser, false);

    public static string[] GetSearchPaths() => g_search_paths.ToArray();

    public static string[] RecentlyOpenedFiles() => g_recent_files.ToArray();
  }
}
