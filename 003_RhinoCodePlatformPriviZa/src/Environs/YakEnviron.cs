/*
 * Exposes Yak packages as an environ by pairing two clients. One is the client from YakAPI with no
 * package folder set, and the other is a dedicated client whose folder is this environ's Location.
 * Single lookups try the first client and fall back to the dedicated one, while listings
 * concatenate both. Adding packages blocks on an async install that reuses a compatible package
 * already in the dedicated folder; otherwise it installs the latest compatible release from the
 * repositories into that folder. Removal throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;

using Yak;

namespace RhinoCodePlatform.PriviZa.Environs
{
  /// <summary>
  /// Each <see cref="YakEnviron"/> represents a pool of downloadable packages available from the built-in Yak client.
  /// This is considered the default <see cref="Environ"/> for all <see cref="YakEnvirons"/>, as it's blessed by Rhino.
  /// </summary>
  public class YakEnviron : Environ<YakPackage, YakEnvironConnection>
  {
    protected const int TIMEOUT_SECS = 30;
    public override string Id { get; }
    public override string Location { get; }

    #region Events
    public override event EnvironEventHandler<PackagesEventArgs> PackagesAdded;
    public override event EnvironEventHandler<PackagesEventArgs> PackagesRemoved;
    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public YakEnviron()
    {
      // YakEnvirons.OfIdentity returns this environ only when asked for this exact id.
      Id = "default";
      // GetFileNameWithoutExtension takes the last segment of the libraries directory. With a
      // directory named langlibs and Rhino major version 8, Location becomes
      // DefaultDirectory/langlibs-yak/8.0.
      var languageId = Path.GetFileNameWithoutExtension(RhinoCode.Stage.LanguageLibraries.Directory);
      Location = Path.Combine(RhinoCode.DefaultDirectory, $"{languageId}-yak", $"{RhinoApp.Version.Major}.0");
    }

    #region State
    public override PackageSiteState SiteState => default;

    #region Inclusion
    /// <inheritdoc/>
    public override bool Contains(PackageSpec pkgSpec) => QueryPackage(pkgSpec) is not null;

    /// <inheritdoc/>
    public override YakPackage QueryPackage(PackageSpec pkgSpec)
    {
      // A match from the first client wins even if the dedicated folder also holds one. Null from
      // both makes Contains false.
      return QueryPackage(YakAPI.GetClient(), pkgSpec) ??
      QueryPackage(GetClient(), pkgSpec);
    }

    /// <inheritdoc/>
    public override IEnumerable<YakPackage> QueryPackages() =>
      QueryPackages(YakAPI.GetClient()).Concat(QueryPackages(GetClient()));
    #endregion
    #endregion

    #region Add
    /// <inheritdoc/>
    public override IEnumerable<YakPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs)
    {
      // Blocks until every spec is processed. The first spec that cannot be installed throws, and
      // specs before it stay installed without being returned.
      return Rhino.Runtime.Code.TaskExtensions.RunSync(() => InstallAsync(pkgSpecs, null));
    }

    /// <inheritdoc/>
    public override IEnumerable<YakPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    {
      return Rhino.Runtime.Code.TaskExtensions.RunSync(() => InstallAsync(pkgSpecs, progress));
    }
    #endregion

    #region Remove
    ///<inheritdoc/>
    public override IEnumerable<YakPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs)
    {
      throw new NotSupportedException();
    }
    ///<inheritdoc/>
    public override IEnumerable<YakPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
    {
      throw new NotSupportedException();
    }
    #endregion

    #region Contents
    /// <inheritdoc/>
    public override IEnumerable<PackageSpec> GetPackageDependencies(PackageSpec pkgSpec)
    {
      // Dependencies are not resolved, so every spec reports none.
      return Enumerable.Empty<PackageSpec>();
    }

    /// <inheritdoc/>
    public override IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, TargetArchitecture architecture)
    {
      var package = QueryPackage(pkgSpec);
      if (package is not null)
      {
        // A filtered YakPackageSpec narrows the libraries with its regex. QueryPackage already
        // built the package with that same filter.
        return ((pkgSpec is YakPackageSpec yakSpec) && yakSpec.HasFilter) ?
          package.GetLibraries(framework, architecture, yakSpec.Filter) :
          package.GetLibraries(framework, architecture);
      }
      return Enumerable.Empty<string>();
    }

    /// <inheritdoc/>
    public override IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec)
    {
      var package = QueryPackage(pkgSpec);
      if (package is not null)
      {
        return package.GetFiles();
      }
      return Enumerable.Empty<string>();
    }

    /// <inheritdoc/>
    public override IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec, string path)
    {
      var package = QueryPackage(pkgSpec);
      if (package is not null)
      {
        return package.GetFiles(path);
      }
      return Enumerable.Empty<string>();
    }
    #endregion

    #region Connection
    public override YakEnvironConnection Connect(ConnectionContext context)
    {
      return new YakEnvironConnection(this, context);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Lists the first client's packages, then the dedicated folder's. A package present in both
    /// appears twice.
    /// </summary>
    public IEnumerable<Yak.Package> ListPackages()
    {
      var shared = YakAPI.GetClient();
      var dedicated = GetClient();
      return shared.List().Concat(dedicated.List());
    }
    /// <summary>
    /// Each call builds a new client and rereads the source settings, so setting changes take
    /// effect on the next call.
    /// </summary>
    public YakClient GetClient()
    {
      return YakAPI.GetClient(Location);
    }
    /// <summary>
    /// Packages are tried in the client's List order and wrapped with the client's folder (and the
    /// spec's filter, if it has one). The first that the spec matches is returned.
    /// </summary>
    protected static YakPackage QueryPackage(YakClient client, PackageSpec pkgSpec)
    {
      var folder = client.PackageFolder;
      foreach (var p in client.List())
      {
        YakPackage yakPackage = (pkgSpec is YakPackageSpec yakSpec && yakSpec.HasFilter) ?
          new YakPackage(folder, p, yakSpec.Filter) :
          new YakPackage(folder, p);
        if (pkgSpec.Matches(yakPackage))
        {
          return yakPackage; // Return first match
        }
      }
      return null;
    }
    /// <summary>
    /// Lazily wraps every listed package without a filter, so the listing is only taken when
    /// enumerated.
    /// </summary>
    protected static IEnumerable<YakPackage> QueryPackages(YakClient client)
    {
      var folder = client.PackageFolder;
      foreach (var p in client.List())
      {
        yield return new YakPackage(folder, p);
      }
    }
    /// <summary>
    /// Specs are installed one after another, awaiting each. The token passed is None, so this path
    /// cannot be cancelled.
    /// </summary>
    protected async Task<IEnumerable<YakPackage>> InstallAsync(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress = default)
    {
      var installed = new List<YakPackage>();
      foreach (var pkgSpec in pkgSpecs)
      {
        installed.Add(await InstallAsync(pkgSpec, CancellationToken.None, progress));
      }
      return installed;
    }
    protected async Task<YakPackage> InstallAsync(PackageSpec pkgSpec, CancellationToken token, IProgress<ProgressReport> progress = default)
    {
      var compatible = false;
      // ToDictionary keys by name, so two packages with the same name in this listing throw
      // ArgumentException.
      var yakPackages = YakAPI.GetClient().List().ToDictionary(p => p.Name);
      var dedicatedClient = GetClient();
      var dedicatedPackages = dedicatedClient.List();
      foreach (var p in dedicatedPackages)
      {
        // Names already present in the dedicated folder are dropped from the repository search. If
        // the first client lists A and B and the dedicated folder holds B, only A is searched.
        yakPackages.Remove(p.Name);
      }

      // Set the filter if needed ...
      System.Text.RegularExpressions.Regex filter = default;
      if (pkgSpec is YakPackageSpec yakSpec && yakSpec.HasFilter)
      {
        filter = yakSpec.Filter;
      }

      // Lookup for a match in the dedicated folder ...
      var package = dedicatedPackages.FirstOrDefault(p =>
      {
        // The lambda sets compatible as a side effect. FirstOrDefault stops at the first true, so
        // compatible ends true only on a match. It ends false when nothing matches, and it is
        // never touched when the folder is empty.
        var installed = new YakPackage(dedicatedClient.PackageFolder, p, filter);
        return compatible =
        (pkgSpec.Matches(installed) && installed.IsCompatible(RhinoApp.Version.Major));
      });
      if (compatible)
      {
        return new YakPackage(dedicatedClient.PackageFolder, package, filter);
      }

      // Search the latest package from all repos ...
      foreach (var p in yakPackages.Values)
      {
        var yakPackage = new YakPackage(dedicatedClient.PackageFolder, p, filter);
        if (!pkgSpec.Matches(yakPackage)) continue;

        // Takes the latest version of a matching package and accepts it if it or any of its
        // distributions is compatible. The first accepted package in dictionary order wins.
        var pkgVersions = new InfoParser(p).Versions;
        if (pkgVersions.TryGetLatest(out Yak.Package yakPkgInfo) &&
          (yakPkgInfo.IsCompatible() || (yakPkgInfo.Distributions.Any(d => d.IsCompatible()))))
        {
          compatible = true;
          package = yakPkgInfo;
          break;
        }
      }
      if (compatible)
      {
        // A failed install status falls through to the same not-found exception as a missing
        // package.
        var result = await dedicatedClient.InstallPackageAsync(package.Name, package.Version, true, progress, token);
        if (result.IsSuccessStatusCode)
        {
          return new YakPackage(dedicatedClient.PackageFolder, package, filter);
        }
      }

      // The package does not exist ...
      // https://tools.ietf.org/html/rfc7231#section-6.5.4
      // https://tools.ietf.org/html/rfc7231#section-6.6.3
      var httpResponse = new HttpResponseMessage(System.Net.HttpStatusCode.NotFound);
      // A NotFound status is raised both when no compatible package exists and when installation
      // fails.
      throw new HttpRequestException("The Not Found/Server Error HTTP status code indicates ...", null, httpResponse.StatusCode);
    }
    #endregion
  }
}
