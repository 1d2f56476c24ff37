// Stand-in for the package manager's library (Yak, not served): makes the repository of a source: a folder or a package server's url.
namespace Yak
{
  public static class PackageRepositoryFactory
  {
    public static IPackageRepository Create(string source, ProductHeaderValue header)
    {
      if (System.Uri.TryCreate(source, System.UriKind.Absolute, out var uri) && !uri.IsFile)
        return new ApiPackageRepository(uri, header);
      return new LocalPackageRepository(uri is not null && uri.IsFile ? uri.LocalPath : source);
    }
  }
}
