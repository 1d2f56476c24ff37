// Stand-in for the host scripting core (Rhino.Runtime.Code): a project: codes in folders, libraries and resources, stored in a file and built into packages by its server.
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Projects;

public interface IProject : ILibrary<IProjectShelf, ProjectPath, ProjectCode>
{
  Guid Id { get; set; }
  ProjectIdentity Identity { get; }
  ProjectSettings Settings { get; }
  ProjectLibraries Libraries { get; }
  ProjectResources Resources { get; }
  IProjectServer Server { get; }

  IStorage Storage { get; }
  bool HasStorage { get; }
  StorageStatus StoredStatus { get; }

  IEnumerable<ProjectPackageBuild> PackageBuilds { get; }
  IEnumerable<ProjectPackageServer> PackageServers { get; }
  IEnumerable<ProjectPublishTarget> PublishTargets { get; }

  event Action<ILibrary> Changed;
  event Action<IProject, ProjectLibrariesSetEventArgs> LibrariesSet;
  event Action<IProject, ProjectResourcesSetEventArgs> ResourcesSet;
  event Action<IProject, StorageSetEventArgs> StorageSet;

  bool ContainsCode(ICode code);
  ProjectCode Find(Guid id);
  ProjectCode Add(ProjectPath path, ICode code);

  /// <summary>Adds <paramref name="code"/> at the project's root folder.</summary>
  ProjectCode Add(ICode code);

  /// <summary>Removes the code of <paramref name="id"/> from the project.</summary>
  void Remove(Guid id);
  void Promote(Guid id);
  void Demote(Guid id);
  void Relink(Guid id, Uri uri);
  IEnumerable<LanguageSpec> QueryLanguageSpecs();

  bool TryLoad();

  /// <summary>Attaches the project to <paramref name="storage"/> and reads it from there; false when the storage holds nothing.</summary>
  bool TryLoad(IStorage storage);
  void Store();

  /// <summary>Attaches the project to <paramref name="storage"/> and stores it there.</summary>
  void Store(IStorage storage);
  bool TryStore();

  void Package(Host host, ProjectPackageBuild build, IProgress<ProgressReport> progress);
  void Preview(Host host, ProjectPackageBuild build, IProgress<ProgressReport> progress);
  Task Publish(Host host, ProjectPackageBuild build, ProjectPackageServer server, IProgress<ProgressReport> progress);
}
