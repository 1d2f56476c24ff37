// Stand-in for the package manager's library (Yak, not served): one build of a package version, for a host version and platform (its
// tag, e.g. "rh8-any" or "rh8-win").
namespace Yak
{
  public sealed class Distribution
  {
    public Distribution(string tag) { Tag = tag ?? "any"; }
    public string Tag { get; }

    /// <summary>True when the build is for any platform or for this one.</summary>
    public bool IsCompatible()
      => Tag.EndsWith("any", System.StringComparison.OrdinalIgnoreCase)
      || (System.OperatingSystem.IsWindows() ? Tag.EndsWith("win") : System.OperatingSystem.IsMacOS() && Tag.EndsWith("mac"));
  }
}
