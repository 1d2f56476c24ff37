using System;
using System.Collections.Generic;
using System.Text;
using DocumentationPlatform;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Renders documentation pages for consumers that aren't talking to the in-process
  /// Eto <see cref="IPage"/> rendering pipeline - for instance a web view. Documentation
  /// pieces carry links in the form of custom URI schemes, see <see cref="PageAddress"/>,
  /// and relative image paths.
  /// </summary>
  internal static class DocumentationPages
  {
    #region Fields

    private static Topic _homePage;

    #region URI schemes

    // The schemes under which pages can be addressed.
    private const string TermScheme = "term";
    private const string SpecScheme = "spec";
    private const string TopicScheme = "topic";
    private const string SearchScheme = "search";

    // Paths beyond the per-content schemes.
    private const string MultiplePath = "page";

    // Multiple page parameters.
    private const string ContentParameter = "c";
    private const string QueryParameter = "q";
    #endregion

    #endregion

    #region URIs and paths

    /// <summary>
    /// Decides whether a link scheme denotes pages that are rendered here.
    /// </summary>
    public static bool IsContentScheme(string scheme)
    {
      return string.Equals(scheme, TermScheme, StringComparison.OrdinalIgnoreCase)
        || string.Equals(scheme, SpecScheme, StringComparison.OrdinalIgnoreCase)
        || string.Equals(scheme, TopicScheme, StringComparison.OrdinalIgnoreCase)
        || string.Equals(scheme, SearchScheme, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Creates the relative path of a page address, starting in a scheme name.
    /// </summary>
    public static string PathFor(PageAddress page)
    {
      switch (page.Kind)
      {
        case PageKind.Content:
          // A single piece keeps the readable scheme/target form; only two or more pieces fall
          // back to the page?c=...&c=... form.
          if (page.Listed.Length == 1)
          {
            return PathForLink(Database.CreateLink(page.Listed[0]));
          }

          StringBuilder path = new StringBuilder(MultiplePath);
          bool first = true;
          foreach (var content in page.Listed)
          {
            // The first parameter opens the query with '?', every later one joins with '&', e.g.
            // "page?c=a&c=b".
            path.Append(first ? '?' : '&');
            first = false;
            // Each link is escaped whole, so its own "://", '?' and '&' can't be read as part of
            // this query; Parse unescapes it again through QueryParameters.
            path.Append(ContentParameter).Append('=').Append(Uri.EscapeDataString(Database.CreateLink(content)));
          }
          return path.ToString();

        case PageKind.Search:
          return SearchScheme + "?" + QueryParameter + "=" + Uri.EscapeDataString(page.Query);

        // Home and any other kind map to the empty path, which Parse reads back as the home
        // address.
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Creates the relative path for a content link. Returns null if it isn't a link that
    /// denotes a piece of content.
    /// </summary>
    public static string PathForLink(string link)
    {
      if (string.IsNullOrEmpty(link)) { return null; }

      int schemeEnd = link.IndexOf("://", StringComparison.Ordinal);
      // A position of zero means an empty scheme, which is rejected like a missing separator.
      if (schemeEnd <= 0) { return null; }

      string scheme = link.Substring(0, schemeEnd).ToLowerInvariant();
      if (!IsContentScheme(scheme)) { return null; }

      string rest = link.Substring(schemeEnd + 3).TrimEnd('/');
      if (scheme == SearchScheme)
      {
        // The target is unescaped before escaping again so that an already escaped query isn't
        // escaped twice, e.g. "a%20b" stays "a%20b" rather than becoming "a%2520b".
        return SearchScheme + "?" + QueryParameter + "=" + Uri.EscapeDataString(Uri.UnescapeDataString(rest));
      }

      // Our paths need to be able to be part of the address of a web view, which
      // would interpret query and fragment markers - so we escape those.
      rest = rest.Replace("?", "%3F").Replace("#", "%23");
      return scheme + "/" + rest;
    }


    /// <summary>
    /// Parses a relative page path into an address, or null for an unknown path.
    /// </summary>
    public static PageAddress Parse(string path)
    {
      path = path ?? string.Empty;
      string query = string.Empty;
      // Only the first '?' splits path from query, so later '?' characters stay in the query text.
      int queryStart = path.IndexOf('?');
      if (queryStart >= 0)
      {
        query = path.Substring(queryStart + 1);
        path = path.Substring(0, queryStart);
      }
      // Leading and trailing slashes are trimmed, so "", "/" and "//" all name the home page.
      path = path.Trim('/');

      if (path.Length == 0)
      {
        return PageAddress.Home;
      }

      if (string.Equals(path, SearchScheme, StringComparison.OrdinalIgnoreCase))
      {
        // The first q parameter wins; later ones are ignored.
        foreach (var parameter in QueryParameters(query))
        {
          if (parameter.Item1 == QueryParameter)
          {
            return PageAddress.ForSearch(parameter.Item2);
          }
        }
        // A search path with no q parameter still yields a search page, with an empty query.
        return PageAddress.ForSearch(string.Empty);
      }

      if (string.Equals(path, MultiplePath, StringComparison.OrdinalIgnoreCase))
      {
        var content = new List<Content>();
        foreach (var parameter in QueryParameters(query))
        {
          if (parameter.Item1 != ContentParameter) { continue; }
          var found = FindContent(parameter.Item2);
          // Links that resolve to nothing are skipped; if none resolve, ForContent turns the empty
          // list into the home address.
          if (found != null) { content.Add(found); }
        }
        return PageAddress.ForContent(content.ToArray());
      }

      int separator = path.IndexOf('/');
      // A path with no slash, or one starting with a slash after trimming, is not a scheme/target
      // path and is unknown.
      if (separator <= 0) { return null; }

      // The target is unescaped here because PathForLink escaped '?' and '#' to %3F and %23 when
      // building the path.
      var single = FindContent(path.Substring(0, separator) + "://" + Uri.UnescapeDataString(path.Substring(separator + 1)));
      return single == null ? null : PageAddress.ForContent(new Content[] { single });
    }

    /// <summary>
    /// Relates a full scheme://target link to the documentation contained in it, or null if
    /// there is no such piece of documentation.
    /// </summary>
    private static Content FindContent(string link)
    {
      int schemeEnd = link.IndexOf("://", StringComparison.Ordinal);
      if (schemeEnd <= 0) { return null; }

      string scheme = link.Substring(0, schemeEnd).ToLowerInvariant();
      string target = link.Substring(schemeEnd + 3).TrimEnd('/');

      Database docs = Docs.Database;
      switch (scheme)
      {
        case TermScheme: return docs.FindTerm(Database.UnescapeUrl(target), false);

        case TopicScheme:
          {
            string escaped = Database.UnescapeUrl(target);
            // Topic paths such as "Runtime_Complexity" are tried as written first, then with
            // underscores read as spaces.
            return docs.FindTopic(escaped, true) ?? docs.FindTopic(escaped.Replace('_', ' '), true);
          }

        case SpecScheme:
          {
            int query = target.IndexOf('?');
            // Anything after '?' in a spec target is ignored; only the Guid before it identifies
            // the specification.
            if (query >= 0) { target = target.Substring(0, query); }
            if (!Guid.TryParse(target, out Guid identifier)) { return null; }
            // Component specifications are created on demand.
            return docs.FindSpec(identifier) ?? Docs.CreateAutomaticSpec(identifier);
          }

        default: return null;
      }
    }

    /// <summary>
    /// Enumerates name=value pairs from a query string.
    /// </summary>
    private static IEnumerable<(string, string)> QueryParameters(string query)
    {
      if (string.IsNullOrEmpty(query)) { yield break; }
      foreach (var parameter in query.Split('&'))
      {
        if (parameter.Length == 0) { continue; }
        int separator = parameter.IndexOf('=');
        // A parameter without '=' is a name with an empty value.
        string name = separator < 0 ? parameter : parameter.Substring(0, separator);
        string value = separator < 0 ? string.Empty : parameter.Substring(separator + 1);
        yield return (Unescape(name), Unescape(value));
      }
    }

    /// <summary>
    /// Reverses query string escaping, '+' is a space.
    /// </summary>
    private static string Unescape(string text)
    {
      // '+' is replaced before unescaping so that an escaped plus, %2B, survives as a literal '+'.
      return Uri.UnescapeDataString(text.Replace('+', ' '));
    }
    #endregion

    #region Rendering

    /// <summary>
    /// Gets the pieces of content behind a page address.
    /// </summary>
    public static Content[] ContentOf(PageAddress page)
    {
      switch (page.Kind)
      {
        case PageKind.Content: return page.Listed;
        case PageKind.Search: return new Content[] { Search(page.Query) };
        // Home and any unrecognised kind render the home page topic.
        default: return new Content[] { HomePage };
      }
    }

    /// <summary>
    /// Renders a page address to a complete HTML document.
    /// </summary>
    public static string RenderHtml(PageAddress page)
    {
      return Viewer.UpdatePlaceholders(Content.CreateFullHtml(Docs.Database, ContentOf(page)));
    }

    /// <summary>
    /// Searches the documentation database for a query.
    /// </summary>
    private static SearchResults Search(string query)
    {
      string text = query ?? string.Empty;
      // A blank query gives empty results instead of searching the database.
      if (string.IsNullOrWhiteSpace(text)) { return new SearchResults(null); }

      // The query text is upper-cased before it is handed to the searcher.
      text = text.ToUpperInvariant();
      var results = new Searcher(text).SearchDatabase(Docs.Database, true, true, true);
      return new SearchResults(results);
    }
    #endregion

    private static Topic HomePage
    {
      get
      {
        // The home topic is built once and cached for later calls.
        if (_homePage != null) { return _homePage; }

        var body = new StringBuilder();
        body.AppendLine("Welcome to the [GH] documentation portal. ");
        body.AppendLine("Here you can read about individual component _specifications_, what they're good for, ");
        body.AppendLine("what their drawbacks and alternatives are, and explore some example files. ");
        body.AppendLine("To get started, have a look at the specifications for ");
        body.AppendLine("[Number Slider](00000000-984c-4141-ab95-3491434e7569), ");
        body.AppendLine("[Integer Parameter](00000000-f9e1-49e0-abd8-2e9f2778160f), ");
        body.AppendLine("[Line 2 Points](00000000-2dc1-4223-9ebd-f20a3d8d7256), ");
        body.AppendLine("or [Multiplication](00000000-2183-4076-b7ae-8b24c62d7bf4).");
        body.AppendLine();
        body.AppendLine("![Grasshopper](GrasshopperBanner)");
        body.AppendLine();
        body.AppendLine("The documentation also provides a set of in-depth _topics_ about various important ");
        body.AppendLine("subjects, both theoretical and pragmatic. For example there are detailed discussions ");
        body.AppendLine("regarding ");
        body.AppendLine("[Runtime Complexity](topic://Runtime_Complexity), ");
        body.AppendLine("[Colour Models](topic://Colour_Models), and ");
        body.AppendLine("[The Canvas Interface](topic://Canvas).");
        body.AppendLine();
        body.AppendLine("Finally, we try hard to add a glossary entry for every uncommon word used in the documentation, ");
        body.AppendLine("so if there's a word you're not sure about, you can always try hovering over it to see whether ");
        body.AppendLine("it links to a glossary term. Nobody would expect you to remember the exact details of ");
        body.AppendLine("the [ArcSecant Function](term://arcsecant), ");
        body.AppendLine("the [Manhattan Metric](term://manhattan), ");
        body.AppendLine("or the [Xoshiro Random Engine](term://xoshiro).");

        _homePage = new Topic("[GH] 2.0 Documentation", "Documentation", body.ToString(), null, null, null, null, "[RMA]", null, ProcessState.Finished);
        return _homePage;
      }
    }
  }
}
