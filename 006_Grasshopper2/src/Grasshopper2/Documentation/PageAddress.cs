using DocumentationPlatform;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Enumeration of the different kinds of page that the documentation portal,
  /// internal or browser-based, can show.
  /// </summary>
  internal enum PageKind
  {
    Home,
    Content,
    Search
  }


  /// <summary>
  /// A rendering-agnostic address of a documentation page.
  /// </summary>
  internal sealed class PageAddress
  {
    /// <summary>
    /// Gets the home page address.
    /// </summary>
    public static PageAddress Home { get; } = new PageAddress(PageKind.Home, null, null);


    /// <summary>
    /// Gets the kind of page that this address designates.
    /// </summary>
    public PageKind Kind { get; }

    /// <summary>
    /// Gets the pieces of content that this address lists, if it designates a
    /// content list. Never null.
    /// </summary>
    public Content[] Listed { get; }

    /// <summary>
    /// Gets the search query specified by this address, or an empty string if it
    /// isn't a search address.
    /// </summary>
    public string Query { get; }


    private PageAddress(PageKind kind, Content[] listed, string query)
    {
      Kind = kind;
      // Listed is never null, so callers can read Length and iterate without a null check; home
      // and search addresses hold an empty array.
      Listed = listed ?? new Content[0];
      Query = query ?? string.Empty;
    }


    /// <summary>
    /// Creates an address for a list of pieces of content.
    /// </summary>
    public static PageAddress ForContent(params Content[] content)
    {
      // An empty or null list has nothing to render, so it becomes the shared home address rather
      // than an empty content page.
      if (content == null || content.Length == 0) { return Home; }
      return new PageAddress(PageKind.Content, content, null);
    }

    /// <summary>
    /// Creates an address for a search query.
    /// </summary>
    public static PageAddress ForSearch(string query)
    {
      return new PageAddress(PageKind.Search, null, query);
    }
  }
}
