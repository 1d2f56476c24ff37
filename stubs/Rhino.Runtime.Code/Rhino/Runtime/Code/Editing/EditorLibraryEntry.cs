// Stand-in for the host scripting core (Rhino.Runtime.Code): a leaf item of an editor library.

namespace Rhino.Runtime.Code.Editing;

public class EditorLibraryEntry
{
  public EditorLibraryEntry(EditorLibraryKind kind, Uri uri, string title, EditorLibraryCard card)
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

  public override string ToString() => Title;
}
