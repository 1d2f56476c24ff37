/*
 * Serves package queries for a connected YakEnviron. Local queries read a cache that is built on
 * first use from the environ's combined listing, with each package resolved to its highest listed
 * version. Remote queries search every source and keep matches per spec. Async Yak calls are run
 * synchronously, and a failed task yields an empty result instead of an exception. After disposal,
 * every query yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Text;

using Yak;

namespace RhinoCodePlatform.PriviZa.Environs
{
  public class YakEnvironConnection : EnvironConnection<YakEnviron>
  {
    protected class YakPackageInfo : PackageInfo
    {
      public YakPackageInfo(string id, PackageVersion version, string description, PackageAvailability availability) :
        base(id, version, id, description)
      {
        Availability = availability;
      }
    }

    /// <summary>
    /// Cap per spec when the query options give no limit.
    /// </summary>
    protected static readonly int s_defaultLimit = 50;

    protected bool m_disposed;

    public YakEnvironConnection(YakEnviron environ, ConnectionContext context) :
      base(environ, context) { m_installed = Array.Empty<YakPackageInfo>(); }

    /// <summary>
    /// An empty array means not loaded. If the listing holds no packages, the cache is rebuilt on
    /// every call.
    /// </summary>
    protected YakPackageInfo[] m_installed;

    #region Inclusion
    public override IEnumerable<IPackageInfo> QueryLocal(CancellationToken token)
    {
      if (!EnsureCache(token)) yield break;

      foreach (var pkgInfo in m_installed)
      {
        if (token.IsCancellationRequested) yield break;

        yield return pkgInfo;
      }
    }
    /// <summary>
    /// A spec with a version needs a case-insensitive exact id plus a version match. Without a
    /// version, a substring is enough, so mesh matches both Mesh and MeshTools. A package matching
    /// several specs is yielded once per spec.
    /// </summary>
    public override IEnumerable<IPackageInfo> QueryLocal(IEnumerable<PackageSpec> specs, CancellationToken token)
    {
      if (!EnsureCache(token)) yield break;

      foreach (var spec in specs)
      {
        var hasVersion = spec.HasVersion;
        foreach (var pkgInfo in m_installed
        .Where(pi => hasVersion
        ? pi.Id.Equals(spec.Id, StringComparison.OrdinalIgnoreCase) && spec.Matches(pi.Version)
        : pi.Id.ContainsIgnoreCase(spec.Id))
        .OrderBy(pi => pi.Id)
        .ThenBy(pi => pi.Version))
        {
          if (token.IsCancellationRequested) yield break;

          yield return pkgInfo;
        }
      }
    }
    #endregion

    #region Query
    public override IEnumerable<IPackageInfo> Query(IEnumerable<PackageSpec> specs, EnvironQueryOptions options, CancellationToken token)
    {
      if (!EnsureCache(token)) yield break;

      // The limit applies per spec, so two specs with the default limit can yield up to 100
      // results.
      var limit = options.Limit ?? s_defaultLimit;
      foreach (var spec in specs)
      {
        if (token.IsCancellationRequested) yield break;

        // Each spec triggers a full search of all sources and a version lookup for every result.
        var packages = Rhino.Runtime.Code.TaskExtensions.RunSync(() => SearchPackagesAsync(spec));
        foreach (var pkg in packages.Take(limit))
        {
          yield return pkg;
        }
      }
    }

    #region Query
    protected Task<YakPackageInfo[]> SearchPackagesAsync(PackageSpec spec)
    {
      return GetPackagesAsync().ContinueWith(task =>
      {
        if (task.Status != TaskStatus.RanToCompletion) return Array.Empty<YakPackageInfo>();

        return task.Result.Where(pi => spec.Matches(pi)).ToArray();
      });
    }
    protected Task<YakPackageInfo[]> GetPackagesAsync()
    {
      var client = m_environ.GetClient();
      return client.SearchAllAsync().ContinueWith(taskPackages =>
      {
        if (taskPackages.Status != TaskStatus.RanToCompletion) return Array.Empty<YakPackageInfo>();

        return taskPackages.Result.Select(p =>
        {
          // Versions are fetched one package at a time. Failures and packages without versions
          // come back null, and OfType drops them.
          return Rhino.Runtime.Code.TaskExtensions.RunSync(() => GetPackage(client, p, default));
        }).OfType<YakPackageInfo>().ToArray();
      });
    }
    /// <summary>
    /// Picks the highest version by ordering and takes the name and description from that version.
    /// A faulted or cancelled lookup gives null.
    /// </summary>
    protected static Task<YakPackageInfo> GetPackage(YakClient client, Yak.Package pkg, PackageAvailability availability)
    {
      return client.ListVersions(pkg.Name).ContinueWith(taskVersions =>
      {
        if (taskVersions.Status != TaskStatus.RanToCompletion) return default;

        // There is always at least the root path
        var versions = taskVersions.Result;
        if (versions.Length > 0)
        {
          var latest = versions.OrderBy(v => v.Version).Last();
          return new YakPackageInfo(latest.Name, latest.Version, latest.Description, availability);
        }
        return default;
      });
    }
    #endregion

    protected bool EnsureCache(CancellationToken token)
    {
      if (m_disposed) return false;
      if (m_installed.Length > 0) return true;

      // Grab installed ...
      var client = m_environ.GetClient();
      if (token.IsCancellationRequested) return false;

      // Versions for packages from both listings are looked up through the dedicated client.
      m_installed = m_environ.ListPackages().
        Select(p => Rhino.Runtime.Code.TaskExtensions.RunSync(() => GetPackage(client, p, default))).
        OfType<YakPackageInfo>().
        ToArray();
      return true;
    }
    #endregion

    /// <summary>
    /// Clearing the cache and setting the flag makes EnsureCache return false, so later queries
    /// yield nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_disposed = true;
        m_installed = Array.Empty<YakPackageInfo>();
      }
      base.Dispose(disposing);
    }
  }
}
