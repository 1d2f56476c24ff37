// Stand-in for the package manager's library (Yak, not served): a place packages are found (a folder, or a package server).
namespace Yak
{
  public interface IPackageRepository
  {
    string Source { get; }
  }
}
