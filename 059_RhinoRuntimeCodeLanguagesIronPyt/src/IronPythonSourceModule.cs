/*
 * Wraps a Python source library as a module that the IronPython runtime compiles, with package
 * specs resolved against the runtime's environments. Compilation is handed to the runtime, and a
 * change to the library triggers a reload of the module by name before the base change handling
 * runs.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.IronPython2;

public class IronPythonSourceModule : PythonSourceModule, ICompiledLanguageLibrary
{
    protected readonly IronPythonRuntime m_runtime;

    public IronPythonSourceModule(LanguageSpec languageSpec, IronPythonRuntime runtime, string name) :
        base(languageSpec, name, new IronPythonPackageSpecifier(runtime.Environs))
    {
        m_runtime = runtime;
    }

    public IronPythonSourceModule(IronPythonRuntime runtime, ILanguageLibrary library) :
        base(library.LanguageSpec, library, new IronPythonPackageSpecifier(runtime.Environs))
    {
        m_runtime = runtime;
    }

    public bool TryCompile(LibraryBuildContext context,
        out CompileReference? compiled,
        out Diagnosis? diagnosis) =>
        ((ICompiledLanguageLibrary)this).TryCompile(context, out compiled, out diagnosis);


    public CompileReference Compile(LibraryBuildContext context) => m_runtime.CompileLibrary(this, context);

    /// <summary>
    /// The module adds no compile references or sources of its own; both are always empty.
    /// </summary>
    public IEnumerable<CompileReference> GetReferences(LibraryBuildOptions options) => Enumerable.Empty<CompileReference>();

    public IEnumerable<CompileSource> GetSources(LibraryBuildOptions options) => Enumerable.Empty<CompileSource>();

    public IEnviron GetEnviron() => m_runtime.Environs.Shared;

    protected override void OnLibraryChanged()
    {
        // The outcome of the reload attempt is not checked, so base change handling proceeds even
        // if the reload fails.
        m_runtime.TryReloadModule(Name);
        base.OnLibraryChanged();
    }
}
