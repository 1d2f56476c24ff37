// Stand-in for the package manager's library (Yak, not served): a package server reached over http. There is none here: every request
// to it fails (the caller gets the server's error).
namespace Yak
{
  public sealed class ApiPackageRepository : IPackageRepository
  {
    public ApiPackageRepository(System.Uri uri, ProductHeaderValue header) { Uri = uri; Header = header; }
    public System.Uri Uri { get; }
    public ProductHeaderValue Header { get; }
    public string Source => Uri.ToString();
  }
}
