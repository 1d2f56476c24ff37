// Stand-in for the host scripting core (Rhino.Runtime.Code): base of the editor libraries (browsers of a language's modules).

namespace Rhino.Runtime.Code.Editing;

public abstract class EditorLibrary
{
  protected EditorLibrary(Uri baseUri) { Base = baseUri; }

  public Uri Base { get; }
  public string Name { get; protected set; } = string.Empty;
  public Version Version { get; protected set; } = new Version(0, 0);

  /// <summary>A library of an older API, listed only when legacy libraries are asked for.</summary>
  public bool IsLegacy { get; protected set; }

  public abstract EditorLibraryPath GetRootPath();

  public virtual Task Expand(EditorLibraryPath path, CancellationToken token) => Expand(path, EditorLibraryFilter.Any, token);
  public virtual Task Expand(EditorLibraryPath path, EditorLibraryFilter filter, CancellationToken token) => Task.CompletedTask;
  public virtual Task Reduce(EditorLibraryPath path)
  {
    path.Reset();
    return Task.CompletedTask;
  }

  public override string ToString() => Name;
}
