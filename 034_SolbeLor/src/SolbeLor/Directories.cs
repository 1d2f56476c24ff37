using System;
using System.IO;

namespace SolbeLor
{
  static class Directories
  {
    /// <summary>
    /// Shared by every user of the machine, as the service downloads for all of them.
    /// </summary>
    public static string DownloadCache => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelteRa", "TelteRaUpdate", "DownloadCache");
  }
}
