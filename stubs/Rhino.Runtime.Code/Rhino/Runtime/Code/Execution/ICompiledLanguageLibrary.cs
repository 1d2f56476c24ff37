// Stand-in for the host scripting core (Rhino.Runtime.Code): a language library that is compiled into an assembly.
using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Execution;

public interface ICompiledLanguageLibrary : ILanguageLibrary
{
  CompileReference Compile(LibraryBuildContext context);
  IEnumerable<CompileReference> GetReferences(LibraryBuildOptions options);
  IEnumerable<CompileSource> GetSources(LibraryBuildOptions options);
  IEnviron GetEnviron();
}
