namespace Grasshopper2.Framework
{
  /// <summary>
  /// How an attempt to restore a missing plugin ended.
  /// </summary>
  public enum RestoreOutcome
  {
    Restored,
    Unavailable,
    NotFound,
    AlreadyInstalled,
    DownloadFailed,
    InstallFailed,
    LoadFailed
  }
}
