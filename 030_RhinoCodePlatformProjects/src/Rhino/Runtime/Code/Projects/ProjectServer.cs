// Stand-in for the host scripting core (Rhino.Runtime.Code): ProjectServer, the base of a kind of project: its name,
// the files it reads projects from, the projects it creates, the inputs it gives their codes and the calls built
// plug-ins make into it (TryInvoke). It stands here rather than in stubs/Rhino.Runtime.Code because its test runs take
// the editor core's stored tests (part 039's IStoredTestsLibrary and StoredTest), and part 039 builds on that stand-in.
using System.Collections.Generic;
using System.Linq;

using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;

namespace Rhino.Runtime.Code.Projects
{
  public abstract class ProjectServer : IProjectServer
  {
    public abstract ProjectServerIdentity Id { get; }

    public abstract IEnumerable<IStorageFilter> StorageFilters { get; }

    /// <summary>The host program the server's projects run in.</summary>
    public abstract IPlatform Platform { get; }

    public abstract IProject CreateProject();

    /// <summary>A new project read from <paramref name="storage"/>.</summary>
    public virtual IProject CreateProject(IStorage storage)
    {
      var project = CreateProject();
      project.TryLoad(storage);
      return project;
    }

    public abstract IEnumerable<Param> GetArguments(LanguageSpec languageSpec);

    public abstract IEnumerable<Param> GetArguments(IProject project, Code code);

    public abstract bool TryPrepareContext(LanguageSpec languageSpec, RunContext context);

    public abstract bool TryPrepareContext(IProject project, Code code, RunContext context);

    public abstract bool TryPrepareContext(IStoredTestsLibrary tests, StoredTest test, RunContext context);

    /// <summary>Answers a call to <paramref name="endpoint"/> (e.g. a built plug-in's "plugins/v1/run").</summary>
    public abstract bool TryInvoke(string endpoint, InvokeContext context);

    IEnumerable<Param> IProjectServer.GetArguments(LanguageIdentity language) => GetArguments(language);

    bool IProjectServer.TryPrepareContext(IProject project, ICode code, RunContext context)
      => code is Code live && TryPrepareContext(project, live, context);

    bool IProjectServer.TryPrepareContext(ILibrary tests, ICode test, RunContext context)
      => tests is IStoredTestsLibrary library && test is StoredTest stored && TryPrepareContext(library, stored, context);
  }
}
