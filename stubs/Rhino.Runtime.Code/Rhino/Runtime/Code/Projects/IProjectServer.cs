// Stand-in for the host scripting core (Rhino.Runtime.Code): the kind of project a platform builds (e.g. a plug-in of the host): it creates and reads projects and prepares the runs of their codes.
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Projects;

public interface IProjectServer
{
  ProjectServerIdentity Id { get; }

  /// <summary>The files the server reads projects from (e.g. "*.rhproj").</summary>
  IEnumerable<IStorageFilter> StorageFilters { get; }

  IProject CreateProject();
  IProject CreateProject(IStorage storage);

  /// <summary>The inputs the codes of a project get from the platform, for a language.</summary>
  IEnumerable<Param> GetArguments(LanguageIdentity language);

  bool TryPrepareContext(IProject project, ICode code, RunContext context);
  bool TryPrepareContext(LanguageSpec spec, RunContext context);
  bool TryPrepareContext(ILibrary tests, ICode test, RunContext context);
}
