/*
 * Lists the managed assemblies in a package as lazy sequences of full paths. Every visitor keeps
 * only files that pass both the library-file check and the managed-assembly check. The visitors
 * differ only in where they search: the whole package tree, a subfolder under Location, or the top
 * level of a framework folder, filtered either by a regex or by a name prefix.
 */
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Environments;

namespace RhinoCodePlatform.PriviZa.Environs;

public class YakPackage : Package
{
  #region packages

  IEnumerable<string> VisitResources()
  {
    foreach (var path in Directory.GetFiles(Location, "*.*", SearchOption.AllDirectories))
    {
      if (path.IsLibraryFile()
        && path.IsManagedAssembly(out var _, out var _))
        yield return path;
    }
  }

  IEnumerable<string> VisitResources(string path)
  {
    // Path.Combine returns the argument unchanged when it is rooted, and then Location is ignored.
    path = Path.Combine(Location, path);
    foreach (var file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
    {
      if (file.IsLibraryFile()
        && file.IsManagedAssembly(out var _, out var _))
        yield return file;
    }
  }

  IEnumerable<string> VisitFramework(string framework, Regex pattern)
  {
    var frameworkDir = GetFrameworkFolder(framework);

    // No search option is given, so only the top level is listed. The regex is matched against the
    // file name only, not the full path.
    foreach (var file in Directory.GetFiles(frameworkDir))
    {
      if (!pattern.IsMatch(Path.GetFileName(file)))
        continue;

      if (file.IsLibraryFile()
        && file.IsManagedAssembly(out var _, out var _))
        yield return file;
    }
  }

  IEnumerable<string> VisitFramework(string framework)
  {
    var frameworkDir = GetFrameworkFolder(framework);
    // The glob Id + "*" keeps names that start with the package Id. For example, Id "Foo" matches
    // both "Foo.dll" and "Foo.Core.dll".
    foreach (var file in Directory.GetFiles(frameworkDir, Id + "*"))
    {
      if (file.IsLibraryFile()
        && file.IsManagedAssembly(out var _, out var _))
        yield return file;
    }
  }

  #endregion
}
