// Stand-in for the host scripting core (Rhino.Runtime.Code): a library file (an assembly or plug-in a script references by path) as a package.

namespace Rhino.Runtime.Code.Environments;

public sealed class LibraryFileInfo : IPackageByPathInfo
{
  public LibraryFileInfo(string location, string description)
  {
    Location = location;
    Description = description;
  }

  public string Id => Path.GetFileName(Location);
  public string Description { get; }
  public string Location { get; }
  public PackageAvailability Availability => File.Exists(Location) ? PackageAvailability.Installed : PackageAvailability.NotInstalled;
}
