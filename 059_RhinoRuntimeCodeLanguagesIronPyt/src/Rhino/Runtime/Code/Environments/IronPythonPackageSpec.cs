/*
 * Describes a Python package by id and version plus the normalized location it came from. A spec
 * built from a bare path gets its id and version from a wheel file name through ParseSpec, and
 * TryCreateFromPath turns any exception from that into false. TryResolvePath maps Location through
 * a resolver and returns a new spec with the same Id and Version.
 */
using System;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Environments;

public class IronPythonPackageSpec : PackageSpec
{
  #region static

  public static bool TryCreateFromPath(string path, out IronPythonPackageSpec wheelSpec)
  {
    wheelSpec = null;
    try { wheelSpec = new IronPythonPackageSpec(path); return true; } catch { }
    return false;
  }

  #endregion

  public string Location { get; }

  public IronPythonPackageSpec(string path)
  : base(ParseSpec(path))
  {
    Location = path.ToNormPath();
  }

  public IronPythonPackageSpec(string id, string version, string path)
  : base(id, version)
  {
    Location = path.ToNormPath();
  }

  public IronPythonPackageSpec(string id, PackageVersionSpec version, string path)
  : base(id, version)
  {
    Location = path.ToNormPath();
  }

  public override bool TryResolvePath(IPathResolver resolver, out PackageSpec resolvedSpec)
  {
    resolvedSpec = null;
    if (resolver.TryGet(Location, out string resolvedPath))
    {
      resolvedSpec = new IronPythonPackageSpec(Id, Version, resolvedPath);
      return true;
    }
    return false;
  }

  public override bool TryGetPath(out string path)
  {
    path = Location;
    return !string.IsNullOrEmpty(path);
  }

  /// <summary>
  /// Uses only the file name, splits it on '-' and needs exactly five parts. For
  /// natsort-3.5.5-py2.py3-none-any.whl the id is natsort and the version is 3.5.5 as formatted by
  /// PackageVersion, giving "natsort==3.5.5". A path not ending in .whl throws.
  /// </summary>
  protected static string ParseSpec(string path)
  {
    if (path.EndsWith(".whl", StringComparison.InvariantCultureIgnoreCase))
    {
      var parts = System.IO.Path.GetFileName(path).Split('-');
      if (parts.Length != 5)
        throw new ArgumentException("Invalid wheel resource name (e.g. \"natsort-3.5.5-py2.py3-none-any.whl\").");
      string id = parts[0];
      var version = new PackageVersion(parts[1]);
      return $"{id}=={version}";
    }
    throw new ArgumentException("Invalid wheel reference. Must be a relative or absolute path to a .whl file formatted like \"natsort-3.5.5-py2.py3-none-any.whl\"");
  }

  public override string ToString() => Location;
}
