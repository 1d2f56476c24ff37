// Stand-in for the package manager's library (Yak, not served): the client of the package repositories. It lists the packages
// installed in its package folder (a folder per package holding its manifest.yml, as an install lays them out) and the
// .yak files of folder repositories; package servers cannot be reached here, so asking one fails with its error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Yak
{
  public sealed class YakClient
  {
    readonly IPackageRepository[] m_repositories;

    public YakClient(params IPackageRepository[] repositories)
    {
      m_repositories = repositories ?? new IPackageRepository[0];
      Package = new PackageClient(this);
    }

    /// <summary>Where packages are installed.</summary>
    public string PackageFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "yak", "packages");

    public Credentials Credentials { get; set; }

    /// <summary>Requests about one package (publishing).</summary>
    public PackageClient Package { get; }

    public IEnumerable<IPackageRepository> Sources => m_repositories;

    /// <summary>The packages installed in <see cref="PackageFolder"/>.</summary>
    public IEnumerable<Package> List()
    {
      if (!Directory.Exists(PackageFolder))
        return new Package[0];
      return Directory.GetFiles(PackageFolder, "manifest.yml", SearchOption.AllDirectories)
                      .Select(ReadManifest).Where(p => p is not null).ToArray();
    }

    /// <summary>Every package the repositories offer.</summary>
    public Task<Package[]> SearchAllAsync() => Task.Run(() => m_repositories.SelectMany(Search).ToArray());

    /// <summary>The versions of a package that the repositories offer.</summary>
    public Task<Package[]> ListVersions(string name)
      => Task.Run(() => m_repositories.SelectMany(Search).Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray());

    /// <summary>Installs a package version from the repositories into <see cref="PackageFolder"/>.</summary>
    public Task<HttpResponseMessage> InstallPackageAsync<TProgress>(string name, string version, bool dependencies, IProgress<TProgress> progress, CancellationToken token)
      => Task.Run(() =>
      {
        foreach (var folder in m_repositories.OfType<LocalPackageRepository>())
        {
          var file = Directory.Exists(folder.Location)
            ? Directory.GetFiles(folder.Location, "*.yak").FirstOrDefault(f => Path.GetFileName(f).StartsWith($"{name}-{version}-", StringComparison.OrdinalIgnoreCase))
            : null;
          if (file is null) continue;
          var target = Path.Combine(PackageFolder, name);
          System.IO.Compression.ZipFile.ExtractToDirectory(file, target, overwriteFiles: true);
          return new HttpResponseMessage(HttpStatusCode.OK);
        }
        if (m_repositories.OfType<ApiPackageRepository>().FirstOrDefault() is { } server)
          throw ServerUnreachable(server);
        return new HttpResponseMessage(HttpStatusCode.NotFound);
      }, token);

    IEnumerable<Package> Search(IPackageRepository repository)
    {
      if (repository is ApiPackageRepository server)
        throw ServerUnreachable(server);
      var folder = ((LocalPackageRepository)repository).Location;
      if (!Directory.Exists(folder))
        return new Package[0];
      // <name>-<version>-<distribution>.yak
      return Directory.GetFiles(folder, "*.yak").Select(f => Path.GetFileNameWithoutExtension(f).Split('-'))
                      .Where(parts => parts.Length >= 3)
                      .Select(parts => new Package(parts[0], parts[1], string.Empty, new[] { new Distribution(string.Join("-", parts.Skip(2))) }))
                      .ToArray();
    }

    internal static HttpRequestException ServerUnreachable(ApiPackageRepository server)
      => new HttpRequestException($"The package server {server.Uri} can not be reached");

    static Package ReadManifest(string file)
    {
      try
      {
        var deserializer = new DeserializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance).IgnoreUnmatchedProperties().Build();
        var manifest = deserializer.Deserialize<Manifest>(File.ReadAllText(file));
        return manifest?.Name is null ? null : new Package(manifest.Name, manifest.Version, manifest.Description, new[] { new Distribution("any") });
      }
      catch (YamlDotNet.Core.YamlException)
      {
        return null;
      }
    }
  }

  /// <summary>The requests about one package.</summary>
  public sealed class PackageClient
  {
    readonly YakClient m_client;
    internal PackageClient(YakClient client) { m_client = client; }

    /// <summary>Publishes a .yak file to the repository (a folder repository copies it there).</summary>
    public Task Push(string yakFile, IProgress<float> progress)
      => Task.Run(() =>
      {
        foreach (var repository in m_client.Sources)
        {
          if (repository is ApiPackageRepository server)
            throw YakClient.ServerUnreachable(server);
          var folder = ((LocalPackageRepository)repository).Location;
          Directory.CreateDirectory(folder);
          File.Copy(yakFile, Path.Combine(folder, Path.GetFileName(yakFile)), overwrite: true);
          progress?.Report(1f);
        }
      });
  }
}
