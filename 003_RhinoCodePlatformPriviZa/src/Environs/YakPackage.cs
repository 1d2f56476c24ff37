using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Serialization;
using Yak.Helpers;
using System.Text.RegularExpressions;
namespace RhinoCodePlatform.PriviZa.Environs;
/// <summary>
/// A package installed by the yak package manager.
/// </summary>
public class YakPackage : Rhino.Runtime.Code.Environments.Package
{
public string Location { get; }

/// <summary>
/// Captures only the leading digits of folder names such as "net7.0"; the lazy quantifier still
/// takes every digit because "\.0" must follow, so "net48" never matches and yields no version.
/// </summary>
static readonly Regex s_versionFinder = new("net(?<version>\\d+?)\\.0");
/// <summary>
/// Gets whether the specific instance of <see cref="YakPackage"/> has a file name filter.
/// </summary>
public bool HasFilter => Filter is not null;
/// <summary>
/// Gets the file filter for this instance, if any.
/// </summary>
public Regex Filter { get; protected set; } = null!;
/// <summary>
/// Initializes a new instance of the <see cref="YakPackage"/> class.
/// </summary>
/// <param name="packageFolder">
/// Package location folder.
/// </param>
/// <param name="package">
/// Yak package.
/// </param>
public YakPackage(string packageFolder, Yak.Package package) : this(packageFolder, package.Name, package.Version)
{
    m_yakPackage = package;
}
/// <summary>
/// Initializes a new instance of the <see cref="YakPackage"/> class.
/// </summary>
/// <param name="packageFolder">
/// Package location folder.
/// </param>
/// <param name="package">
/// Yak package.
/// </param>
/// <param name="filter">
/// The file filter. If not null, it'll be used in addition to the typical file extension check.
/// </param>
public YakPackage(string packageFolder, Yak.Package package, Regex filter) : this (packageFolder, package.Name, package.Version)
{
    Filter = filter;
    m_yakPackage = package;
}
/// <summary>
/// The yak package this one was made from, if any; its distributions name the hosts it is built for.
/// </summary>
readonly Yak.Package m_yakPackage;
/// <summary>
/// Whether the package has a distribution for host version <paramref name="hostMajor"/> ("rh8-...") and
/// this platform; a package not made from a yak package is taken as compatible.
/// </summary>
public bool IsCompatible(int hostMajor)
    => m_yakPackage is null || m_yakPackage.Distributions.Any(d => d.Tag.StartsWith($"rh{hostMajor}", StringComparison.OrdinalIgnoreCase) && d.IsCompatible());
/// <summary>
/// Initializes a new instance of the <see cref="YakPackage"/> class.
/// </summary>
/// <param name="packageFolder">
/// Package location folder.
/// </param>
/// <param name="id"></param>
/// <param name="version"></param>
public YakPackage(string packageFolder, string id, string version) : base(id, version)
{
    // Packages are laid out as folder/id/version, so two versions of one id resolve to separate
    // locations.
    Location = Path.Combine(packageFolder, id, version);
}
/// <summary>
/// Initializes a new instance of the <see cref="YakPackage"/> class.
/// </summary>
/// <param name="packageFolder">
/// Package location folder.
/// </param>
/// <param name="id"></param>
/// <param name="version"></param>
/// <param name="filter">
/// The file filter. If not null, it'll be used in addition to the typical file extension check.
/// </param>
public YakPackage(string packageFolder, string id, string version, Regex filter) : base(id, version)
{
    Location = Path.Combine(packageFolder, id, version);
    Filter = filter;
}
/// <inheritdoc/>
public override IEnumerable<string> GetLibraries(Rhino.Runtime.Code.TargetFramework framework, Rhino.Runtime.Code.TargetArchitecture architecture)
{
    // A filter replaces the default id-prefix lookup, so with a filter a library need not start
    // with the package id.
    if (HasFilter)
        return GetLibraries(framework, architecture, Filter);
    return GetPackageLibraries(framework);
}
/// <inheritdoc/>
public override IEnumerable<string> GetFiles()
{
    // Searches every sub-folder, so libraries for all frameworks in the package are returned
    // together, not just the best match.
    foreach (var file in Directory.GetFiles(Location, "*.*", SearchOption.AllDirectories))
    {
        if (!file.IsLibraryFile())
            continue;
        if (!file.IsManagedAssembly(out _, out _))
            continue;
        yield return file;
    }
}
/// <inheritdoc/>
public override IEnumerable<string> GetFiles(string path)
{
    // path is taken relative to the package location; a rooted path would replace Location under
    // Path.Combine rules.
    string strPath = Path.Combine(Location, path);
    foreach (var file in Directory.GetFiles(strPath, "*.*", SearchOption.AllDirectories))
    {
        if (!file.IsLibraryFile())
            continue;
        if (!file.IsManagedAssembly(out _, out _))
            continue;
        yield return file;
    }
}
/// <summary>
/// Gets the libraries in the framework folder of this package
/// whose file names match the regular expression <paramref name="pattern"/>.
/// </summary>
public IEnumerable<string> GetLibraries(Rhino.Runtime.Code.TargetFramework framework, Rhino.Runtime.Code.TargetArchitecture architecture, Regex pattern)
{
    // Only the top level of the chosen framework folder is scanned; libraries in nested folders
    // are not returned here.
    string rootFolder = GetFrameworkFolder(framework);
    foreach (var file in Directory.GetFiles(rootFolder))
    {
        string fileName = Path.GetFileName(file);
        if (!pattern.IsMatch(fileName))
            continue;
        if (!file.IsLibraryFile())
            continue;
        if (!file.IsManagedAssembly(out _, out _))
            continue;
        yield return file;
    }
}
/// <summary>
/// Gets only the libraries that match the package id.
/// </summary>
protected IEnumerable<string> GetPackageLibraries(Rhino.Runtime.Code.TargetFramework framework)
{
    string rootFolder = GetFrameworkFolder(framework);
    // The pattern is a prefix match, so id "Foo" also picks up "FooBar.dll"; the library and
    // managed checks below then drop non-assembly files.
    foreach (var file in Directory.GetFiles(rootFolder, $"{Id}*"))
    {
        if (!file.IsLibraryFile())
            continue;
        if (!file.IsManagedAssembly(out _, out _))
            continue;
        yield return file;
    }
}
/// <summary>
/// Gets the sub-folder for a given <paramref name="framework"/>.
/// </summary>
/// <param name="framework">Framework to get the sub-folder for.</param>
/// <returns>The sub-folder.</returns>
protected string GetFrameworkFolder(Rhino.Runtime.Code.TargetFramework framework)
{
    string install;
    switch (framework.Kind)
    {
        default:
            // Picks the highest "netN.0" folder present, so with net6.0 and net8.0 the result is
            // the net8.0 moniker, regardless of the requested framework's own version.
            var versions = Directory.GetDirectories(Location, "net*.0")
                .Select(f =>
                {
                    var match = s_versionFinder.Match(f);
                    if (match.Success)
                        return int.Parse(match.Groups["version"].Value);
                    // A name that passes the glob but not the regex counts as version 0 and is
                    // only chosen if nothing higher exists.
                    return 0;
                })
                .ToArray();
            if (versions.Length != 0)
            {
                int maxVersion = versions.Max();
                install = Rhino.Runtime.Code.TargetFramework.NETCore(maxVersion).GetMoniker();
            }
            else
                // No framework folder: the libraries are in the package folder itself (the scripting core
                // names no moniker for an unspecified framework).
                install = string.Empty;
            break;

        case Rhino.Runtime.Code.TargetFrameworkKind.NETFramework:
            // .NET Framework requests always map to the latest .NET Framework folder, never an
            // older one.
            install = Rhino.Runtime.Code.TargetFramework.LatestNETFramework.GetMoniker();
            break;
    }
    return Path.Combine(Location, install);
}
}
