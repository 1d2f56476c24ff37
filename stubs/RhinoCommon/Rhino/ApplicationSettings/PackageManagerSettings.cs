// Stand-in for the host SDK: Rhino.ApplicationSettings.PackageManagerSettings, the package manager's
// settings, in memory. No package source is configured by default, so nothing is downloaded.
namespace Rhino.ApplicationSettings
{
  public static class PackageManagerSettings
  {
    /// <summary>The package sources, separated by semicolons.</summary>
    public static string Sources { get; set; } = string.Empty;
  }
}
