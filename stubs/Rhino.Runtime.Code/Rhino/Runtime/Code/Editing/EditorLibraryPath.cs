// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of an editor library, with its sub folders and entries.

namespace Rhino.Runtime.Code.Editing;

public class EditorLibraryPath
{
  public EditorLibraryPath(EditorLibraryKind kind, Uri uri, EditorLibraryCard card, EditorLibraryAttribute attributes)
    : this(kind, uri, card.Title, card)
  {
    Attributes = attributes;
  }

  public EditorLibraryPath(EditorLibraryKind kind, Uri uri, string title, EditorLibraryCard card)
  {
    Kind = kind;
    Uri = uri;
    Title = title;
    Card = card;
  }

  public EditorLibraryKind Kind { get; }
  public Uri Uri { get; }
  public string Title { get; }
  public EditorLibraryCard Card { get; }
  public EditorLibraryAttribute Attributes { get; }

  public List<EditorLibraryPath> Paths { get; } = new List<EditorLibraryPath>();
  public List<EditorLibraryEntry> Entries { get; } = new List<EditorLibraryEntry>();

  public void Add(EditorLibraryPath path) => Paths.Add(path);
  public void Add(EditorLibraryEntry entry) => Entries.Add(entry);

  /// <summary>Removes the sub folders and entries (before the path is expanded again).</summary>
  public void Reset()
  {
    Paths.Clear();
    Entries.Clear();
  }

  public override string ToString() => Title;
}
