// Stand-in for the host scripting core (Rhino.Runtime.Code): a zipped runtime package embedded in an assembly.

namespace Rhino.Runtime.Code.Environments;

public sealed class RuntimePackage
{
  public RuntimePackage(string id, System.Reflection.Assembly assembly, string resourceName, int version)
  {
    Id = id;
    Assembly = assembly;
    ResourceName = resourceName;
    Version = version;
  }

  public RuntimePackage(string id, System.Reflection.Assembly assembly, string resourceName) : this(id, assembly, resourceName, 0) { }

  /// <summary>A package for one processor architecture (<see cref="TargetArchitecture.Any"/> for all).</summary>
  public RuntimePackage(string id, System.Reflection.Assembly assembly, string resourceName, TargetArchitecture architecture) : this(id, assembly, resourceName, 0) { Architecture = architecture; }

  public TargetArchitecture Architecture { get; }

  public string Id { get; }
  public System.Reflection.Assembly Assembly { get; }
  public string ResourceName { get; }
  public int Version { get; }

  /// <summary>Extracts the package's zip resource into <paramref name="directory"/>.</summary>
  public Result ExtractZipTo(string directory, bool overwrite)
  {
    var name = Assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(ResourceName, StringComparison.Ordinal));
    if (name is null) return Result.Fail($"Resource {ResourceName} is not in {Assembly.GetName().Name}");
    try
    {
      using var stream = Assembly.GetManifestResourceStream(name);
      using var zip = new System.IO.Compression.ZipArchive(stream);
      foreach (var entry in zip.Entries)
      {
        var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, entry.FullName));
        if (entry.FullName.EndsWith("/")) { System.IO.Directory.CreateDirectory(path); continue; }
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        if (overwrite || !File.Exists(path))
          System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, path, overwrite);
      }
      return Result.Ok;
    }
    catch (Exception ex)
    {
      return Result.Fail(ex.Message);
    }
  }

  /// <summary>Extracts the package into the core's packages folder and answers its spec.</summary>
  public Result<PackageSpec> Extract()
  {
    var directory = System.IO.Path.Combine(RhinoCode.Directory, "packages", Id);
    var result = ExtractZipTo(directory, overwrite: true);
    return result.Failure ? Result<PackageSpec>.Fail(result.Message) : Result<PackageSpec>.Success(new PackageSpec(Id, Version.ToString()));
  }

  public override bool Equals(object obj) => obj is RuntimePackage p && p.Id == Id && p.Version == Version;
  public override int GetHashCode() => (Id ?? string.Empty).GetHashCode() ^ Version;
  public override string ToString() => $"{Id} ({Version})";
}
