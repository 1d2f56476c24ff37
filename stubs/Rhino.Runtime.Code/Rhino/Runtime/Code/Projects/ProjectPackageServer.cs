// Stand-in for the host scripting core (Rhino.Runtime.Code): a server projects are published to.

namespace Rhino.Runtime.Code.Projects;

public abstract class ProjectPackageServer : ISerializable
{
  protected ProjectPackageServer(string id, string title)
  {
    Id = id;
    Title = title;
  }

  public string Id { get; }
  public string Title { get; }

  /// <summary>The server asks to sign in before publishing.</summary>
  public bool NeedsAuth { get; protected set; }

  /// <summary>Signs in to the server; false when it cannot.</summary>
  public abstract Task<bool> TryAuthInto();

  /// <summary>Signs out of the server.</summary>
  public virtual Task<bool> TryAuthOut() => Task.FromResult(true);

  /// <summary>Publishes a built package file to the server (a server that takes none says so).</summary>
  public virtual Task Push(string packageFile, IProgress<float> progress) => throw new NotSupportedException($"{Title} takes no packages");

  public virtual void Read(IReader reader) { }
  public virtual void Write(IWriter writer) { }
}
