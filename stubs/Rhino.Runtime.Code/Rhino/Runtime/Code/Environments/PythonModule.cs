// Stand-in for the host scripting core (Rhino.Runtime.Code): a stored python module (library) with its package specifier.

namespace Rhino.Runtime.Code.Environments;

public abstract class PythonModule : LanguageStoredLibrary
{
  protected PythonModule(LanguageSpec spec, Uri uri, PackageSpecifierByText packageSpecifier) : base(spec, uri)
  {
    PackageSpecifier = packageSpecifier;
  }

  public PackageSpecifierByText PackageSpecifier { get; }
}
