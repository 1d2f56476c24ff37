/*
 * Represents an IronPython module library that hands source-library creation and compilation to
 * the shared IronPythonRuntime. It reports no references or sources of its own. When the library
 * changes, the runtime is asked to reload the module by its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  public class IronPythonModule : PythonModule, ICompiledLanguageLibrary
  {
    protected readonly IronPythonRuntime m_runtime;

    public IronPythonModule(LanguageSpec languageSpec, IronPythonRuntime runtime, Uri uri)
      : base(languageSpec, uri, new IronPythonPackageSpecifier(runtime.Environs))
    {
      m_runtime = runtime;
    }

    public override LanguageSourceLibrary CreateSourceLibrary() => new IronPythonSourceModule(m_runtime, this);

    public bool TryCompile(LibraryBuildContext context, out CompileReference compiled, out Diagnosis diagnosis) =>
      LanguageLibraryExtensions.TryCompile((ICompiledLanguageLibrary)this, context, out compiled, out diagnosis);

    public CompileReference Compile(LibraryBuildContext context) => m_runtime.CompileLibrary(this, context);

    public IEnumerable<CompileReference> GetReferences(LibraryBuildOptions options) => Enumerable.Empty<CompileReference>();

    public IEnumerable<CompileSource> GetSources(LibraryBuildOptions options) => Enumerable.Empty<CompileSource>();

    /// <summary>
    /// Every module returns the runtime's shared environ, not one of its own.
    /// </summary>
    public IEnviron GetEnviron() => m_runtime.Environs.Shared;

    protected override void OnLibraryChanged()
    {
      // The reload is requested before the base change handling runs.
      m_runtime.TryReloadModule(Name);
      base.OnLibraryChanged();
    }
  }
}
