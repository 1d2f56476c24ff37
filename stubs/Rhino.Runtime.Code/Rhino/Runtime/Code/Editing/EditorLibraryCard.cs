// Stand-in for the host scripting core (Rhino.Runtime.Code): the title and documentation of an editor library item.

namespace Rhino.Runtime.Code.Editing;

public sealed class EditorLibraryCard
{
  public static EditorLibraryCard Empty { get; } = new EditorLibraryCard(string.Empty, string.Empty);

  public EditorLibraryCard(string title, string documentation)
  {
    Title = title ?? string.Empty;
    Documentation = documentation ?? string.Empty;
  }

  public string Title { get; }
  public string Documentation { get; }
}
