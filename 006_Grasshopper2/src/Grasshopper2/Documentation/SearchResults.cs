/*
 * Renders a set of documentation content items as an HTML search results page. The body template
 * is one placeholder, which InjectHtml replaces with an ordered list built by HtmlBuilder and
 * capped at the first hundred results. Each entry gets an icon, a linked heading with an optional
 * plain-text descriptor, and a snippet from the database. Markdown fragments are turned into
 * inline HTML by stripping paragraph tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using DocumentationPlatform;

namespace Grasshopper2.Documentation
{
  internal sealed class SearchResults : Content
  {
    private const int MaximumResults = 100;
    private const int SnippetLength = 240;

    public SearchResults(IEnumerable<Content> results) :
      base(null, null, ProcessState.Create, null, null)
    {
      // Null input gives an empty array, so InjectHtml can enumerate Results without a null check.
      Results = (results != null) ? results.ToArray() : Array.Empty<Content>();
    }

    public Content[] Results { get; }

    protected override string BodyTemplate
    {
      // InjectHtml replaces this exact token, so the two strings must stay identical.
      get { return "{{{simple}}}"; }
    }

    protected override string InjectHtml(Database database, string html)
    {
      var builder = new DocumentationPlatform.Display.HtmlBuilder(false);
      using (builder.MultiSpan("ol", new[] { ("class", "search-results") }))
      {
        // Results past the hundredth are dropped silently; the list element is still emitted when
        // there are no results.
        foreach (var result in Results.Take(MaximumResults))
        {
          AppendResult(database, builder, result);
        }
      }

      return html.Replace("{{{simple}}}", builder.ToString());
    }

    private static void AppendResult
    (
      Database database,
      DocumentationPlatform.Display.HtmlBuilder builder,
      Content content
    )
    {
      using (builder.MultiSpan("li", new[] { ("class", "search-result") }))
      {
        using (builder.SingleSpan("div", new[] { ("class", "search-result-icon") }))
        {
          builder.Append(MarkdownToInlineHtml(database, CreateContentIcon(content)));
        }

        using (builder.SingleSpan("div", new[] { ("class", "search-result-heading") }))
        {
          var linkHtml = MarkdownToInlineHtml
          (
            database,
            Database.CreateCommonMarkLink(content)
          );
          // Swaps the link's class pair for a single class, e.g. class="doc-link spec-link"
          // becomes class="search-result-link".
          builder.Append(_linkClasses.Replace(linkHtml, "class=\"search-result-link\""));

          var about = CreateAbout(content);
          if (!string.IsNullOrEmpty(about))
          {
            // The descriptor is plain text and is HTML-encoded here, unlike the snippet, which is
            // appended exactly as the database returns it.
            builder.Append(" <span class=\"search-result-about\">" + WebUtility.HtmlEncode(about) + "</span>");
          }
        }

        var snippet = database.CreateSnippetHtml(content, SnippetLength);
        if (!string.IsNullOrEmpty(snippet))
        {
          using (builder.SingleSpan("div", new[] { ("class", "search-result-snippet") }))
          {
            builder.Append(snippet);
          }
        }
      }
    }

    // Render a markdown link or thumbnail inline (without the surrounding <p>... </p>).
    private static string MarkdownToInlineHtml(Database database, string markdown)
    {
      // Skips the database call for empty markdown, which CreateContentIcon returns for
      // unrecognised content types.
      if (string.IsNullOrEmpty(markdown))
        return string.Empty;

      return database
        .ContentToHtml(markdown, Array.Empty<string>())
        .Replace("<p>", string.Empty)
        .Replace("</p>", string.Empty)
        .Trim();
    }

    // Build a markdown image reference for the content's own thumbnail.
    private static string CreateContentIcon(Content content)
    {
      if (content is Term term)
        return string.Format("![{0}](term={1})", term.Word, term.Word[0]);
      if (content is Spec spec)
        return string.Format("![{0}](icon={1})", spec.SafeName, spec.Id);
      if (content is Topic topic)
        return string.Format("![{0}](topic={1})", topic.Title, topic.TitleClean[0]);
      return string.Empty;
    }

    // Short descriptor shown after the title (spec category, topic category, number of
    // definitions for the glossary), or an empty string when there isn't anything useful to say.
    private static string CreateAbout(Content content)
    {
      // Blank parts are dropped before joining, e.g. category "Maths" with an empty subcategory
      // gives "Maths" with no dangling separator.
      if (content is Spec spec)
        return Join(" › ", spec.Category, spec.SubCategory);
      if (content is Topic topic)
        return Join(" · ", "Topic", topic.Category);
      // Three definitions produce "Glossary · 3 definitions"; one or none produce just "Glossary".
      if (content is Term term)
        return (term.DefinitionCount > 1) ? $"Glossary · {term.DefinitionCount} definitions" : "Glossary";
      return string.Empty;
    }

    private static string Join(string separator, params string[] parts)
    {
      return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
    }

    /// <summary>
    /// Matches the class attribute of any link kind written in lowercase letters, such as doc-link
    /// topic-link.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex _linkClasses =
  new System.Text.RegularExpressions.Regex
  (
    "class=\"doc-link [a-z]+-link\"",
    System.Text.RegularExpressions.RegexOptions.Compiled
  );
  }
}
