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
    public static string TemplateFolder { get; set; } = DefaultTemplateFolderForLanguageID(AppearanceSettings.LanguageIdentifier);

    public static string GetDataFolder(bool currentUser) => RhinoApp.GetDataDirectory(currentUser, false);

    public static string[] GetSearchPaths() => g_search_paths.ToArray();

    public static string[] RecentlyOpenedFiles() => g_recent_files.ToArray();

    /// <summary>Hook for the host example: puts a file first in the recent-files list, as the host does when it opens one.</summary>
    public static void HostAddRecentFile(string path)
    {
      g_recent_files.Remove(path);
      g_recent_files.Insert(0, path);
    }

    /// <summary>The standard templates' folder; the stand-in keeps one for every language.</summary>
    public static string DefaultTemplateFolderForLanguageID(int languageId) => Path.Combine(RhinoApp.GetDataDirectory(false, false), "Templates");
  }
}
