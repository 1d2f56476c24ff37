/*
 * Builds Yak clients over each package source in Rhino's package manager settings, optionally
 * pointing the client at a given package folder.
 */
using System.Linq;

using Yak;

namespace RhinoCodePlatform.PriviZa.Environs
{
  public static class YakAPI
  {
    static readonly ProductHeaderValue s_yakEnvironsHeader = new ProductHeaderValue("yak_environs");

    public static YakClient GetClient()
    {
      // The source setting is split on semicolons, and each part becomes one repository tagged
      // with the yak_environs product header.
      var sourceRepos = Rhino.ApplicationSettings.PackageManagerSettings.Sources
        .Split(';')
        .Select(s => PackageRepositoryFactory.Create(s, s_yakEnvironsHeader))
        .ToArray();
      return new YakClient(sourceRepos);
    }
    public static YakClient GetClient(string packageFolder)
    {
      var client = GetClient();
      // The folder is set after construction, so the client already has every configured
      // repository.
      client.PackageFolder = packageFolder;
      return client;
    }
  }
}
