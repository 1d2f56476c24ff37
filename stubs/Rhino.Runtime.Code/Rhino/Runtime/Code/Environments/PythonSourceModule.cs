// Stand-in for the host scripting core (Rhino.Runtime.Code): a python module (library) built from source codes.

namespace Rhino.Runtime.Code.Environments;

public abstract class PythonSourceModule : LanguageSourceLibrary
{
  protected PythonSourceModule(LanguageSpec spec, string name, PackageSpecifierByText packageSpecifier) : base(spec, name)
  {
    PackageSpecifier = packageSpecifier;
  }

  protected PythonSourceModule(LanguageSpec spec, ILanguageLibrary library, PackageSpecifierByText packageSpecifier) : base(spec, library)
  {
    PackageSpecifier = packageSpecifier;
  }

  /// <summary>A module of the codes of <paramref name="library"/>, with no package specifier.</summary>
  protected PythonSourceModule(LanguageSpec spec, ILanguageLibrary library) : base(spec, library) { }

  public PackageSpecifierByText PackageSpecifier { get; }
}
