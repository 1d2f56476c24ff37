/*
 * Registers language entries for C#, Python 2 and Python 3. Each entry has an identity and a set
 * of specifiers and creates stored libraries from a URI. Each CreateLibrary(Uri) returns a module
 * bound to its language spec. That module's CreateSourceLibrary returns a matching source module,
 * which receives the same spec and the module itself as its owning library. The two Python entries
 * share one module type and differ only in their spec and version.
 */
using System;
using System.Collections.Generic;

using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Projects.Surrogates
{
  public sealed class SurrogateCSharp : Language<Rhino.Runtime.Code.Code>
  {
    /// <summary>
    /// The specifier set is reused from the shared C# specifiers, and derived types cannot replace
    /// it because it is sealed.
    /// </summary>
    public sealed override IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.CSharpSpecifiers;

    /// <summary>
    /// The Python surrogates share the identifier "teltera.proxy.python" and differ only by
    /// version. This C# surrogate has its own identifier.
    /// </summary>
    public override LanguageIdentity Id { get; } = new LanguageIdentity("ProxyCSharp", "teltera.proxy.csharp", new Version(9, 0, 0));

    public override LanguageStoredLibrary CreateLibrary(Uri uri)
    {
      // The URI is handed to the module unchanged, and no source is loaded here.
      return new ProxyCSharpModule(LanguageSpec.CSharp, uri);
    }

    public override LanguageSourceLibrary CreateLibrary(string name)
    {
      throw new NotImplementedException();
    }

    public override Rhino.Runtime.Code.Code CreateCode()
    {
      throw new NotImplementedException();
    }
  }

  #region proxies

  sealed class ProxyCSharpModule : CSharpLibrary
  {
    public ProxyCSharpModule(LanguageSpec spec, Uri uri) : base(spec, uri) { }

    public override LanguageSourceLibrary CreateSourceLibrary()
    {
      // Passes this module as the owning library so the source module refers back to it.
      return new ProxyCSharpSourceModule(LanguageSpec, this);
    }
  }

  sealed class ProxyCSharpSourceModule : CSharpSourceLibrary
  {
    public ProxyCSharpSourceModule(LanguageSpec spec, ILanguageLibrary library) : base(spec, library) { }
  }

  #endregion

  public sealed class SurrogatePython2 : Language<Rhino.Runtime.Code.Code>
  {
    public sealed override IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.Python2Specifiers;

    /// <summary>
    /// Version 2.0.0 is what separates this identity from the Python 3 one.
    /// </summary>
    public override LanguageIdentity Id { get; } = new LanguageIdentity("ProxyPython2", "teltera.proxy.python", new Version(2, 0, 0));

    public override LanguageStoredLibrary CreateLibrary(Uri uri)
    {
      // Passing Python2 here is what makes the shared module type act as a Python 2 module.
      return new SurrogatePythonModule(LanguageSpec.Python2, uri);
    }

    public override LanguageSourceLibrary CreateLibrary(string name)
    {
      throw new NotImplementedException();
    }

    public override Rhino.Runtime.Code.Code CreateCode()
    {
      throw new NotImplementedException();
    }
  }

  public sealed class SurrogatePython3 : Language<Rhino.Runtime.Code.Code>
  {
    public sealed override IEnumerable<ILanguageSpecifier> Specifiers { get; } = StorageExtensionLanguageSpecifier.Python3Specifiers;

    public override LanguageIdentity Id { get; } = new LanguageIdentity("ProxyPython3", "teltera.proxy.python", new Version(3, 0, 0));

    public override LanguageStoredLibrary CreateLibrary(Uri uri)
    {
      // Same module type as Python 2; only the Python3 spec differs.
      return new SurrogatePythonModule(LanguageSpec.Python3, uri);
    }

    public override LanguageSourceLibrary CreateLibrary(string name)
    {
      throw new NotImplementedException();
    }

    public override Rhino.Runtime.Code.Code CreateCode()
    {
      throw new NotImplementedException();
    }
  }


  sealed class SurrogatePythonModule : PythonModule
  {
    public SurrogatePythonModule(LanguageSpec spec, Uri uri) : base(spec, uri) { }

    public override LanguageSourceLibrary CreateSourceLibrary()
    {
      // The source module inherits this module's spec and points back to this module.
      return new SurrogatePythonSourceModule(LanguageSpec, this);
    }
  }

  sealed class SurrogatePythonSourceModule : PythonSourceModule
  {
    public SurrogatePythonSourceModule(LanguageSpec spec, ILanguageLibrary library) : base(spec, library) { }
  }
}
