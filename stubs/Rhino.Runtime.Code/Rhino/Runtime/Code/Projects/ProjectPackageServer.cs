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
  public virtual bool NeedsAuth => false;

  /// <summary>Signs in to the server; false when it cannot.</summary>
  public abstract Task<bool> TryAuthInto();

  /// <summary>Signs out of the server.</summary>
  public virtual Task TryAuthOut() => Task.CompletedTask;

  public abstract void Read(IReader reader);
  public abstract void Write(IWriter writer);
}
