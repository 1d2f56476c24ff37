// Stand-in for the host scripting core (Rhino.Runtime.Code): the project servers registered with the core, found by the files they read; the runs of project codes are prepared by them.
using Rhino.Runtime.Code.Registry;

namespace Rhino.Runtime.Code.Projects;

public sealed class ProjectServerRegistry : IEnumerable<IProjectServer>
{
  readonly object m_lock = new object();
  readonly List<IProjectServer> m_servers = new List<IProjectServer>();

  public void Register(IProjectServer server) { lock (m_lock) if (!m_servers.Contains(server)) m_servers.Add(server); }

  IProjectServer[] Registered() { lock (m_lock) return m_servers.ToArray(); }

  public IEnumerable<IProjectServer> Query() => Registered();

  /// <summary>The servers that read the file at <paramref name="uri"/>.</summary>
  public DictionaryRegistryQuery<IProjectServer, ProjectServerIdentity, ProjectServerSpec, ProjectServerRegistry> WhereReads(Uri uri)
    => new DictionaryRegistryQuery<IProjectServer, ProjectServerIdentity, ProjectServerSpec, ProjectServerRegistry>(
      Registered().Where(s => s.StorageFilters.Any(f => f.Passes(uri))));

  public bool HasServerFor(Uri uri) => WhereReads(uri).Count > 0;

  /// <summary>The project stored at <paramref name="storage"/>, created by the first server that reads it.</summary>
  public IProject CreateProject(IStorage storage)
    => WhereReads(storage.Uri).FirstOrDefault() is { } server
      ? server.CreateProject(storage)
      : throw new NotSupportedException($"No project server reads {storage.Uri}");

  /// <summary>The inputs the servers give the codes of a language.</summary>
  public IEnumerable<Param> GetArguments(LanguageIdentity language) => Registered().SelectMany(s => s.GetArguments(language)).ToArray();

  /// <summary>The arguments for the latest registered language of the spec (none when no language matches).</summary>
  public IEnumerable<Param> GetArguments(LanguageSpec spec) => RhinoCode.Languages.QueryLatest(spec) is ILanguage language ? GetArguments(language.Id) : Array.Empty<Param>();

  public bool TryPrepareContext(LanguageSpec spec, RunContext context)
    => Registered().Aggregate(false, (done, s) => s.TryPrepareContext(spec, context) | done);

  public bool TryPrepareContext(ILibrary tests, ICode test, RunContext context)
    => Registered().Aggregate(false, (done, s) => s.TryPrepareContext(tests, test, context) | done);

  public IEnumerator<IProjectServer> GetEnumerator() => ((IEnumerable<IProjectServer>)Registered()).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
