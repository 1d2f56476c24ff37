/*
 * Queries Yak packages for an environment connection. Installed listings and searches both go
 * through GetPackage, which keeps a package only if some source offers a compatible distribution
 * for its exact version. The synchronous overrides first call EnsureCache. They then either stream
 * m_installed or block on SearchPackagesAsync, checking the cancellation token between yielded
 * items.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Yak;

namespace RhinoCodePlatform.PriviZa.Environs;

public partial class YakEnvironConnection : EnvironConnection<YakEnviron>
{
  /// <summary>
  /// Asks every source in turn; a later source with a compatible distribution overwrites an earlier
  /// match, so the description comes from the last such source. A source that throws is skipped.
  /// The result carries the package's own version, not the one the source returned.
  /// </summary>
  private static async Task<YakPackageInfo?> GetPackage(ClientBase client, Package pkg, PackageAvailability availability = PackageAvailability.All)
  {
    Yak.Version? version = null;
    foreach (var source in client.Sources)
    {
      try
      {
        var ver = await source.GetVersion(pkg.Name, pkg.Version).ConfigureAwait(false);
        if (ver.Distributions.Any(d=> d.IsCompatible(false)))
          version = ver;
      }
      catch
      {
      }
    }
    if (version is null)
      return null;

    var name = pkg.Name;
    var ver2 = new PackageVersion(pkg.Version);
    var description = version.Description;
    return new YakPackageInfo(name, ver2, description, availability);
  }

  /// <summary>
  /// Checks each installed package against the sources one after another, so installed packages
  /// that no source offers compatibly are left out.
  /// </summary>
  public async Task<YakPackageInfo[]> GetInstalledPackagesAsync()
  { 
    var installed = new List<YakPackageInfo>();
    var client1 = m_environ.GetClient();
    foreach (Package pkg in await client1.Package.GetAll().ConfigureAwait(false))
    {
      YakPackageInfo? package = await GetPackage(client1, pkg).ConfigureAwait(false);
      if (package is not null)
        installed.Add(package);
    }
    return installed.ToArray();
  }

  [DisplayName("Get All Packages")]
  public override IEnumerable<IPackageInfo> GetAllPackages(QueryOptions? options, CancellationToken token = default)
  {
    if (!EnsureCache(token))
      yield break;

    foreach (var package in m_installed)
    {
      if (token.IsCancellationRequested)
        yield break;

      yield return package;
    }
  }

  [DisplayName("Search")]
  public override IEnumerable<IPackageInfo> SearchPackages(PackageSpec directive, QueryOptions? options, CancellationToken token = default)
  {
    return base.SearchPackages(directive, options, token);
  }

  [DisplayName("Search Many")]
  public override IEnumerable<IPackageInfo> SearchPackages(IEnumerable<PackageSpec> specs, QueryOptions? options, CancellationToken token = default)
  {
    if (!EnsureCache(token))
      yield break;

    // The limit applies per spec, not to the total: with a limit of 10 and two specs, up to 20
    // items can be yielded.
    var limit = options?.Limit ?? s_defaultLimit;
    foreach (var spec in specs)
    {
      if (token.IsCancellationRequested)
        yield break;

      // Blocks the iterator until the async search for this spec completes; options are not passed
      // on.
      var packs = Rhino.Runtime.Code.TaskExtensions.RunSync(() => SearchPackagesAsync(spec));
      var limitted = packs.Take(limit);
      foreach (var info in limitted)
        yield return info;
    }
  }

  public async Task<YakPackageInfo[]> SearchPackagesAsync(PackageSpec spec, QueryOptions? options = null)
  {
    var hasVersion = spec.HasVersion;
    var list = new List<YakPackageInfo>();
    var client = m_environ.GetClient();
    foreach (var pack in await client.Search(spec.Id).ConfigureAwait(false))
    {
      var id = pack.Name;
      var version = new PackageVersion(pack.Version);

      // Only versioned specs are filtered here, needing an exact case-insensitive id and a
      // matching version; without a version every search hit is kept.
      if (hasVersion)
      {
        if (!spec.Id.Equals(id, StringComparison.OrdinalIgnoreCase) || !spec.Matches(version))
          continue;
      }

      var info = await GetPackage(client, pack);
      if (info is not null)
        list.Add(info);
    }

    return list.ToArray();
  }

  public override IEnumerable<IPackageInfo> SearchInstalledPackages(IEnumerable<PackageSpec> specs, QueryOptions? options, CancellationToken token = default)
  {
    if (!EnsureCache(token))
      yield break;

    foreach (var spec in specs)
    {
      var hasVersion = spec.HasVersion;
      // Unlike SearchPackagesAsync, the id matches as a substring. Each spec's hits are sorted by
      // id then version, so a package matching two specs is yielded twice.
      foreach (var pkg in from pkg in m_installed
                          where pkg.Id.Contains(spec.Id, StringComparison.OrdinalIgnoreCase)
                                && (!hasVersion || spec.Matches(pkg.Version))
                          orderby pkg.Id, pkg.Version
                          select pkg)
      {
        if (token.IsCancellationRequested)
          yield break;

        yield return pkg;
      }
    }
  }
}
