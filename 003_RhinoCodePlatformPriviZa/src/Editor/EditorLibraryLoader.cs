/*
 * Builds the reference libraries the script editor uses for documentation and completion, as one
 * lazy sequence that does nothing until it is enumerated. First come the loaded RhinoCommon,
 * Grasshopper, GH_IO and Eto assemblies, each paired with a URL builder for its API docs. Then it
 * yields the previous Rhino major version's RhinoCommon, Grasshopper and GH_IO, taken from NuGet
 * packages that are already present, with internal members included. A library that fails to load
 * is logged and skipped.
 */
#pragma warning disable CS0618
using System.Collections;
using System.Reflection;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;

namespace RhinoCodePlatform.PriviZa;

internal static partial class EditorLibraryLoader
{
  public static IEnumerable<EditorLibrary> GetEditorLibraries()
  {
    var rhcmn = Assembly.Load("RhinoCommon").Location;
    var rhdoc = null as string;

    // The XML doc file is looked for only with .NET Framework references, two directory levels
    // above the assembly: for .../a/b/RhinoCommon.dll it is .../a/RhinoCommon.xml. Otherwise rhdoc
    // stays null.
    if (PriviZaPlatform.UseNETFrameworkReferences())
    {
      rhdoc = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(rhcmn))!, "RhinoCommon.xml");
    }
    yield return new AssemblyEditorLibrary(rhcmn, rhdoc,
      new DocifyUrlBuilder(new Uri("https://developer.docs.example/api/rhinocommon/")));

    var gh1cmn = Assembly.Load("Grasshopper").Location;
    yield return new AssemblyEditorLibrary(gh1cmn, urlBuilder:
      new DocifyUrlBuilder(new Uri("https://developer.docs.example/api/gh1/")));

    var gh1Serial = Assembly.Load("GH_IO").Location;
    yield return new AssemblyEditorLibrary(gh1Serial, urlBuilder:
      new DocifyUrlBuilder(new Uri("https://developer.docs.example/api/gh1/")));

    var etorhno = Assembly.Load("Eto").Location;
    yield return new AssemblyEditorLibrary(etorhno, urlBuilder:
      new SandCastleUrlBuilder(new Uri("https://pages.picoe.ca/docs/api/html/")));

    // This is one below the running major version. Rhino 8 gives 7 and queries RhinoCommon==7,
    // while Rhino 7 gives 6 and the sequence ends here.
    var rhinoMajor = RhinoApp.Version.Major - 1;
    if (rhinoMajor < 7)
      yield break;

    var prevRhinoPackages = GetPackageLibraries(new PackageSpec($"RhinoCommon=={rhinoMajor}"), TargetFramework.LatestNETFramework);
    foreach (var lib in prevRhinoPackages.Where(l => l.EndsWith("RhinoCommon.dll")))
    {
      AssemblyEditorLibrary? rhino = null;
      // C# does not allow yield return inside a try that has a catch. The library is therefore
      // built in the try and yielded after it, and a null result means that package was skipped.
      try
      {
        var rhinoBuilder = new DocifyUrlBuilder(new Uri("https://developer.docs.example/api/rhinocommon/"));
        rhino = new AssemblyEditorLibrary(lib, urlBuilder: rhinoBuilder, includeInternal: true);
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Warn($"Error generating docs for Rhino {rhinoMajor} libraries | {x.Message}");
      }

      if (rhino is not null)
      {
        yield return rhino;
      }
    }

    var packages = GetPackageLibraries(new PackageSpec($"Grasshopper=={rhinoMajor}"), TargetFramework.LatestNETFramework);
    // The ordering puts Grasshopper.dll ahead of GH_IO.dll.
    foreach (var lib in packages.Where(l => l.EndsWith("Grasshopper.dll") || l.EndsWith("GH_IO.dll")).OrderBy(l => (l.EndsWith("Grasshopper.dll") ? 0 : (l.EndsWith("GH_IO.dll") ? 1 : int.MaxValue))))
    {
      AssemblyEditorLibrary? gh = null;
      try
      {
        var ghBuilder = new SandCastleUrlBuilder(new Uri("https://developer.docs.example/api/grasshopper/html/"));
        gh = new AssemblyEditorLibrary(lib, urlBuilder: ghBuilder, includeInternal: true);
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Warn($"Error generating docs for Grasshopper {rhinoMajor} libraries | {x.Message}");
      }

      if (gh is not null)
      {
        yield return gh;
      }
    }
  }

  /// <summary>
  /// When addMissingPackage is false the package is only queried, not added. Any exception is
  /// logged and turned into an empty sequence, so callers just get no libraries.
  /// </summary>
  private static IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, bool addMissingPackage = false)
  {
    try
    {
      var pkg = addMissingPackage ?
        NuGetEnvirons.User.AddPackage(pkgSpec) :
        NuGetEnvirons.User.QueryPackage(pkgSpec);
      return pkg.GetLibraries(framework);
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Warn($"Error installing {pkgSpec} libraries | {x.Message}");
      return Enumerable.Empty<string>();
    }
  }
}
#pragma warning restore CS0618
