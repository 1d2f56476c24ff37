// Stand-in for the host scripting core (Rhino.Runtime.Code): a place a project is published to.

namespace Rhino.Runtime.Code.Projects;

public abstract class ProjectPublishTarget : ISerializable
{
  protected ProjectPublishTarget(string title, string uri)
  {
    Title = title;
    Uri = uri;
  }

  public string Title { get; }
  public string Uri { get; }

  /// <summary>The server asks to sign in before publishing.</summary>
  public bool NeedsAuth { get; protected set; }

  /// <summary>Signs in to the target; false when it cannot.</summary>
  public abstract Task<bool> TryAuthInto();
  public virtual Task<bool> TryAuthOut() => Task.FromResult(true);

  public virtual void Read(IReader reader) { }
  public virtual void Write(IWriter writer) { }
}
