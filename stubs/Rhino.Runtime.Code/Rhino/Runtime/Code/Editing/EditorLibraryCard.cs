// Stand-in for the host scripting core (Rhino.Runtime.Code): the title and documentation of an editor library item.

using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Editing;

public sealed class EditorLibraryCard
{
  public static EditorLibraryCard Empty { get; } = new EditorLibraryCard(string.Empty, string.Empty);

  public EditorLibraryCard(string title, string documentation)
  {
    Title = title ?? string.Empty;
    Documentation = documentation ?? string.Empty;
  }

  public EditorLibraryCard(string title, string documentation, UriSet url) : this(title, documentation) { Url = url; }

  public string Title { get; }
  public string Documentation { get; }

  /// <summary>The page of the item's documentation on the web, for the light and the dark look.</summary>
  public UriSet Url { get; }
  public bool HasUrl => Url?.Light is not null;
}
