// Stand-in for the host scripting core (Rhino.Runtime.Code): a stored python module (library) with its package specifier.

namespace Rhino.Runtime.Code.Environments;

public abstract class PythonModule : LanguageStoredLibrary
{
  protected PythonModule(LanguageSpec spec, Uri uri, PackageSpecifierByText packageSpecifier) : base(spec, uri)
  {
    PackageSpecifier = packageSpecifier;
  }

  /// <summary>A module with no package specifier.</summary>
  protected PythonModule(LanguageSpec spec, Uri uri) : base(spec, uri) { }

  public PackageSpecifierByText PackageSpecifier { get; }
}
