// Stand-in for the older node editor's SDK: the editor's settings that code reads and sets.
namespace Grasshopper
{
  public static class CentralSettings
  {
    /// <summary>Whether opening a document with missing plug-ins offers to download them (the stand-in has no package server to ask).</summary>
    public static bool TryDownloadMissingPlugins { get; set; } = true;
  }
}
