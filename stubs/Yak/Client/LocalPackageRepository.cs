// Stand-in for the package manager's library (Yak, not served): packages kept as .yak files in a folder.
namespace Yak
{
  public sealed class LocalPackageRepository : IPackageRepository
  {
    public LocalPackageRepository(string location) { Location = location; }
    public string Location { get; }
    public string Source => Location;
  }
}
