//
// Page templates shared by every exported document: the static HTML shell
// (top bar, search box, navigation sidebar, footer) and the listing pages.
//
namespace StaticDocumentation
{
  /// <summary>
  /// Builds every page of the static site as one HTML string. Build and FaviconHref are static
  /// state read while pages are rendered, so set them before calling any page method. Each page
  /// method writes its own content and hands it to Shell, which adds the head, top bar, sidebar,
  /// footer and script.
  /// </summary>
  internal static class Template
  {
    /// <summary>
    /// Favicon link used by every page; when null the site's own
    /// <c>assets/favicon.svg</c> is used.
    /// </summary>
    internal static string FaviconHref;

    /// <summary>The Rhino whose Grasshopper&nbsp;2 rendered this site, or null.</summary>
    internal static BuildInfo Build;

    /// <summary>Provenance of a built site: enough to name the exact Grasshopper&nbsp;2.</summary>
    internal sealed class BuildInfo
    {
      /// <summary>
      /// Always HTML-encoded before it goes into markup, except in GeneratorContent, whose whole
      /// result is encoded by Shell instead.
      /// </summary>
      public string RhinoVersion;
      /// <summary>
      /// Left at its default of DateTime.MinValue, it counts as unknown: BuildPage shows "unknown"
      /// and Home leaves out the date clause.
      /// </summary>
      public System.DateTime RhinoBuildDate;
      /// <summary>
      /// Shown as a commit link only when IsSha accepts it; other non-empty text is shown encoded
      /// without a link, and empty shows "unknown".
      /// </summary>
      public string RhinoCommit;
      public string GrasshopperCommit;
      /// <summary>
      /// Every format labels this value UTC or appends Z but never converts it, so the label is
      /// only right if the value is already UTC.
      /// </summary>
      public System.DateTime Exported;
    }

    #region build provenance

    /// <summary>
    /// Null becomes an empty string, so callers can pass optional build fields without checking
    /// them.
    /// </summary>
    static string E(string s) => System.Net.WebUtility.HtmlEncode(s ?? string.Empty);

    /// <summary>
    /// Cuts a hash to its first 8 characters, e.g. "0123456789abcdef" becomes "01234567". A string
    /// of 8 or fewer characters comes back unchanged, and null comes back as null, which E then
    /// treats as empty.
    /// </summary>
    static string Short(string sha) => sha?.Length > 8 ? sha.Substring(0, 8) : sha;

    /// <summary>
    /// Accepts at least 7 hex digits of either case. "abc123" is too short and "abc123g" is not all
    /// hex, so both are shown as plain text.
    /// </summary>
    static bool IsSha(string s) =>
      !string.IsNullOrEmpty(s) && s.Length >= 7 && System.Linq.Enumerable.All(s, System.Uri.IsHexDigit);

    /// <summary>
    /// Link text is the short hash and the title attribute holds the full one. The repo name goes
    /// into the URL as given, so only fixed names should be passed.
    /// </summary>
    static string CommitLink(string repo, string sha) => IsSha(sha)
      ? $"<a href=\"https://github.com/teltera/{repo}/commit/{E(sha)}\" title=\"{E(sha)}\">{E(Short(sha))}</a>"
      : E(sha);

    /// <summary>The footer: the Rhino whose Grasshopper&nbsp;2 rendered the site.</summary>
    static string Footer()
    {
      // Build is read once into a local so the null check and the field reads see the same object.
      var b = Build;
      var sb = new System.Text.StringBuilder("<footer class=\"site-foot\">");
      if (b == null)
      {
        // No provenance recorded: fall back to the plain product line.
        sb.Append("<span>Grasshopper&nbsp;2 documentation</span>");
      }
      else
      {
        // With an export time of 14:05, this reads "Rhino / GH2 <version>, export <yyyy-MM-dd>
        // 14:05 UTC". Only the version text is encoded, because the rest comes from a fixed
        // format.
        var line = $"Rhino&nbsp;/&nbsp;GH2 {E(b.RhinoVersion)}, export {b.Exported:yyyy-MM-dd HH:mm} UTC";
        sb.Append($"<span>{line}</span>");
      }
      sb.Append("</footer>\n");
      return sb.ToString();
    }

    /// <summary>Content for the generator <c>&lt;meta&gt;</c> tag: exporter plus build.</summary>
    static string GeneratorContent()
    {
      // Values are joined raw with "; " here. Shell HTML-encodes the whole string when it writes
      // the generator meta tag.
      var b = Build;
      if (b == null)
        return "GH2DocsSiteExport";

      // The version is always listed once Build exists. The two commit entries are added only when
      // they are non-empty.
      var parts = new System.Collections.Generic.List<string> { "GH2DocsSiteExport", "rhino " + b.RhinoVersion };
      if (!string.IsNullOrEmpty(b.RhinoCommit))
        parts.Add("rhino-commit " + b.RhinoCommit);
      if (!string.IsNullOrEmpty(b.GrasshopperCommit))
        parts.Add("grasshopper2-commit " + b.GrasshopperCommit);
      parts.Add($"exported {b.Exported:yyyy-MM-ddTHH:mm:ssZ}");
      return string.Join("; ", parts);
    }

    /// <summary>
    /// The page that discloses the build metadata.
    /// </summary>
    public static string BuildPage()
    {
      // Only the row label is encoded. The value cell is inserted as HTML, so callers must pass
      // text they have already encoded, or the link built by CommitLink.
      string Row(string name, string value) => $"<tr><th>{E(name)}</th><td>{value}</td></tr>\n";

      var b = Build;
      var sb = new System.Text.StringBuilder();
      sb.Append("<div class=\"crumbs\"><span class=\"kind-badge kind-auto\">Developers</span></div>\n");
      sb.Append("<article class=\"content\">\n<h1>Build</h1>\n");
      if (b == null)
      {
        sb.Append("<p>This export carries no build information.</p>\n");
      }
      else
      {
        // A date at or below MinValue is treated as unset and shown as "unknown".
        var builtOn = b.RhinoBuildDate > System.DateTime.MinValue ? $"{b.RhinoBuildDate:yyyy-MM-dd}" : "unknown";
        sb.Append("<p>The Rhino whose Grasshopper&nbsp;2 rendered this site, and the sources it was built from.</p>\n");
        sb.Append("<table>\n<tbody>\n");
        sb.Append(Row("Rhino", E(b.RhinoVersion)));
        sb.Append(Row("Rhino build date", E(builtOn)));
        // An empty commit shows "unknown" rather than a link.
        sb.Append(Row("teltera/rhino", string.IsNullOrEmpty(b.RhinoCommit) ? "unknown" : CommitLink("rhino", b.RhinoCommit)));
        sb.Append(Row("teltera/grasshopper", string.IsNullOrEmpty(b.GrasshopperCommit) ? "unknown" : CommitLink("grasshopper", b.GrasshopperCommit)));
        sb.Append(Row("Exported", $"{b.Exported:yyyy-MM-dd HH:mm} UTC"));
        sb.Append("</tbody>\n</table>\n");
      }
      sb.Append("</article>");

      // An empty root means the page sits at the site root. An empty activeSection matches no
      // sidebar entry, and the extra meta tag keeps search engines from indexing this page.
      return Shell(
        docTitle: "Build",
        activeSection: "",
        inner: sb.ToString(),
        root: "",
        extraHead: "<meta name=\"robots\" content=\"noindex, nofollow\">\n");
    }

    #endregion

    /// <summary>
    /// Wrap already-formatted page content in the full site chrome.
    /// </summary>
    public static string Shell(string docTitle, string activeSection, string inner, string root, string extraHead = null)
    {
      // Marks the link whose id equals activeSection as active. The href is root + rel +
      // "index.html", so with root "../" the Glossary link becomes "../terms/index.html".
      string Nav(string rel, string id, string label)
      {
        var cls = id == activeSection ? " class=\"active\"" : string.Empty;
        return $"<a href=\"{root}{rel}index.html\"{cls}>{label}</a>";
      }

      var sb = new System.Text.StringBuilder();
      sb.Append("<!DOCTYPE html>\n<html lang=\"en\">\n<head>\n");
      sb.Append("<meta charset=\"utf-8\">\n");
      sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n");
      // The title is encoded; everything else in the head is built from fixed text or from root.
      sb.Append($"<title>{E(docTitle)} · Grasshopper 2 Docs</title>\n");
      // A set FaviconHref replaces the root-relative default and is written without encoding.
      sb.Append($"<link rel=\"icon\" href=\"{FaviconHref ?? root + "assets/favicon.svg"}\" type=\"image/svg+xml\">\n");
      sb.Append($"<meta name=\"generator\" content=\"{E(GeneratorContent())}\">\n");
      // extraHead is inserted as raw markup, before the stylesheet link.
      if (extraHead != null)
        sb.Append(extraHead);
      sb.Append($"<link rel=\"stylesheet\" href=\"{root}assets/site.css\">\n");
      // Js turns root into a quoted JavaScript string literal. The saved theme is applied to the
      // html element from inside the head, before any body content is parsed. The try/catch lets
      // the page still load when localStorage throws. Doubled braces are C# escapes for single
      // braces.
      sb.Append($"<script>window.__DOCROOT={Js(root)};(function(){{try{{var t=localStorage.getItem('g2theme');if(t)document.documentElement.dataset.theme=t;}}catch(e){{}}}})();</script>\n");
      sb.Append("</head>\n<body>\n");

      // Top bar
      sb.Append("<header class=\"topbar\">\n");
      // Adds or removes the nav-open class on body; the scrim below only removes it.
      sb.Append("<button class=\"hamburger\" aria-label=\"Menu\" onclick=\"document.body.classList.toggle('nav-open')\">☰</button>\n");
      // Lower-case wordmark: each <i> carries a y/c/p accent class.
      sb.Append("<a class=\"brand\" href=\"" + root + "index.html\" aria-label=\"Grasshopper 2 Documentation\"><span class=\"brand-mark\"></span><span class=\"wordmark\"><i class=\"y\">g</i><i class=\"y\">r</i><i class=\"y\">a</i><i class=\"y\">s</i><i class=\"y\">s</i><i class=\"c\">h</i><i class=\"c\">o</i><i class=\"c\">p</i><i class=\"c\">p</i><i class=\"p\">e</i><i class=\"p\">r</i><sub>2</sub></span></a>\n");
      // The input and results elements have fixed ids and start with the results list hidden.
      sb.Append("<div class=\"search\">\n");
      sb.Append("<input id=\"search-input\" type=\"search\" placeholder=\"Search the documentation…\" autocomplete=\"off\" spellcheck=\"false\">\n");
      sb.Append("<div id=\"search-results\" class=\"search-results\" hidden></div>\n");
      sb.Append("</div>\n");
      sb.Append("<button class=\"theme-toggle\" aria-label=\"Toggle theme\" onclick=\"g2ToggleTheme()\">◐</button>\n");
      sb.Append("<a class=\"rhino-link\" href=\"https://www.product-site.example\" target=\"_blank\" rel=\"noopener\" aria-label=\"product-site.example\"><img src=\"" + root + "assets/rhino-logo.png\" alt=\"Rhino\" width=\"36\" height=\"29\"><span>product-site.example</span></a>\n");
      sb.Append("</header>\n");

      sb.Append("<div class=\"layout\">\n");

      // Sidebar
      sb.Append("<aside class=\"sidebar\" id=\"sidebar\">\n<nav>\n");
      sb.Append(Nav("", "home", "Home"));
      sb.Append(Nav("terms/", "glossary", "Glossary"));
      sb.Append(Nav("topics/", "topics", "Topics"));
      sb.Append(Nav("specs/", "components", "Components"));
      sb.Append("</nav>\n");
      sb.Append("</aside>\n");

      // Clicking the scrim closes the navigation.
      sb.Append("<div class=\"scrim\" onclick=\"document.body.classList.remove('nav-open')\"></div>\n");

      // Main
      sb.Append("<main class=\"main\">\n");
      // Page content is inserted as raw HTML; encoding its parts is up to each page method.
      sb.Append(inner);
      // The footer goes inside main, after the content, so it appears on every page Shell builds.
      sb.Append(Footer());
      sb.Append("\n</main>\n");

      sb.Append("</div>\n");

      // The script is loaded last, so every element above already exists when it runs.
      sb.Append($"<script src=\"{root}assets/site.js\"></script>\n");
      sb.Append("</body>\n</html>\n");
      return sb.ToString();
    }

    /// <summary>
    /// JavaScript string literal.
    /// </summary>
    static string Js(string s) => "\"" + (s ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>
    /// Full page: header + breadcrumb + content.
    /// </summary>
    /// <param name="auto">
    /// The body is the auto-generated fallback (the component's own built-in
    /// description rendered inside the shared markdown shell), not an
    /// authored article. Marked as such on the page.
    /// </param>
    public static string Page(string title, string kind, string activeSection, string body,
      string subtitle, bool auto = false)
    {
      var sb = new System.Text.StringBuilder();
      // The kind text is encoded. activeSection is put into the class name as given, so "glossary"
      // yields kind-glossary.
      var badge = $"<span class=\"kind-badge kind-{activeSection}\">{E(kind)}</span>";
      if (auto)
        badge += "<span class=\"kind-badge kind-auto\" title=\"Generated from the component's built-in descriptions; no authored article yet.\">Auto-generated</span>";
      // A null, empty or whitespace-only subtitle gives no span at all.
      var sub = string.IsNullOrWhiteSpace(subtitle) ? string.Empty : "<span class=\"crumb-sub\">" + E(subtitle) + "</span>";
      sb.Append($"<div class=\"crumbs\">{badge}{sub}</div>\n");
      sb.Append($"<article class=\"content\">\n{body}\n</article>");

      // Page output always uses root "../", so it fits only pages one folder below the site root.
      return Shell(title, activeSection, sb.ToString(), root: "../");
    }

    /// <summary>
    /// Home page.
    /// </summary>
    public static string Home(int terms, int topics, int specs)
    {
      var sb = new System.Text.StringBuilder();
      sb.Append("<section class=\"hero\">\n");
      sb.Append("<h1>Grasshopper&nbsp;2 Documentation</h1>\n");
      sb.Append("<p class=\"lede\">What the words mean, how the ideas fit together, and what every component does.</p>\n");
      sb.Append("</section>\n");

      sb.Append("<section class=\"cards\">\n");
      // These hrefs have no root prefix because Home is rendered with root "".
      sb.Append(Card("terms/index.html", "Glossary", $"{terms} terms",
        "Short definitions of the words Grasshopper uses, from <em>Absolute</em> to <em>Zebra</em>."));
      sb.Append(Card("topics/index.html", "Topics", $"{topics} articles",
        "Longer explanations of the ideas underneath: data trees, colour, display, and more."));
      sb.Append(Card("specs/index.html", "Components", $"{specs} components",
        "One page per component and parameter, grouped as in the toolbar."));
      sb.Append("</section>\n");

      sb.Append("<section class=\"note\">\n");
      sb.Append("<h2>About this site</h2>\n");
      sb.Append("<p>Every page is generated from the Grasshopper&nbsp;2 documentation source with the same rendering engine used inside Grasshopper, so the prose, cross-links, tables and figures match what you see in the application.</p>\n");
      sb.Append("<p>The same documentation is available inside Grasshopper&nbsp;2 itself, where the example files shown here can be dragged onto the canvas and explored live.</p>\n");
      if (Build != null)
      {
        var b = Build;
        // Here an unset build date is left out instead of shown as "unknown".
        var builtOn = b.RhinoBuildDate > System.DateTime.MinValue
          ? $" of {b.RhinoBuildDate:yyyy-MM-dd}" : string.Empty;
        sb.Append($"<p>This site documents the Grasshopper&nbsp;2 that ships inside <strong>Rhino&nbsp;{E(b.RhinoVersion)}</strong>{E(builtOn)}");
        sb.Append($". Exported {b.Exported:yyyy-MM-dd}.</p>\n");
      }
      sb.Append("</section>\n");

      return Shell("Home", "home", sb.ToString(), root: "");
    }

    /// <summary>
    /// Title and meta are encoded, but desc is raw HTML so the home cards can use tags like em.
    /// </summary>
    static string Card(string href, string title, string meta, string desc)
    {
      return $"<a class=\"card\" href=\"{href}\">"
           + $"<div class=\"card-body\"><h3>{E(title)}</h3><div class=\"card-meta\">{E(meta)}</div><p>{desc}</p></div></a>\n";
    }

    /// <summary>
    /// Glossary listing grouped by first letter.
    /// </summary>
    public static string GlossaryIndex(System.Collections.Generic.IEnumerable<DocumentationPlatform.Term> terms,
      System.Collections.Generic.IReadOnlyDictionary<string, string> termUrl)
    {
      // Terms are sorted case-insensitively once. GroupBy keeps that order inside each group, so
      // terms under each letter stay sorted.
      var all = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(terms, t => t.Word, System.StringComparer.OrdinalIgnoreCase));
      // Group keys are sorted ordinally, so "#" (0x23) comes before "A"–"Z", and non-ASCII letters
      // come after "Z".
      var groups = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.GroupBy(all, t => GroupLetter(t.Word)), g => g.Key, System.StringComparer.Ordinal));

      var sb = new System.Text.StringBuilder();
      sb.Append("<div class=\"crumbs\"><span class=\"kind-badge kind-glossary\">Glossary</span></div>\n");
      sb.Append("<article class=\"content index-page\">\n");
      sb.Append($"<h1>Glossary</h1>\n<p class=\"lede\">{all.Count} terms.</p>\n");

      sb.Append("<div class=\"alpha-bar\">");
      foreach (var g in groups)
        sb.Append($"<a href=\"#g{g.Key}\">{E(g.Key)}</a>");
      sb.Append("</div>\n");

      foreach (var group in groups)
      {
        sb.Append($"<h2 id=\"g{group.Key}\" class=\"alpha-head\">{E(group.Key)}</h2>\n");
        sb.Append("<ul class=\"link-list columns\">\n");
        foreach (var t in group)
          sb.Append($"<li><a class=\"term-link\" href=\"{"../"}{termUrl[t.Word]}\">{E(t.Word)}</a></li>\n");
        sb.Append("</ul>\n");
      }

      sb.Append("</article>\n");
      return Shell("Glossary", "glossary", sb.ToString(), root: "../");
    }

    static string GroupLetter(string word)
    {
      // Takes the first non-space character, so "  zebra" becomes "Z" and "3D" falls under "#". An
      // empty or whitespace-only word throws IndexOutOfRangeException.
      var c = char.ToUpperInvariant(word.TrimStart()[0]);
      return char.IsLetter(c) ? c.ToString() : "#";
    }

    /// <summary>
    /// Topics listing grouped by category.
    /// </summary>
    public static string TopicsIndex(System.Collections.Generic.IEnumerable<DocumentationPlatform.Topic> topics,
      System.Collections.Generic.IReadOnlyDictionary<string, string> topicUrl)
    {
      // A blank category is grouped under "Other". Groups are ordered ignoring case, but GroupBy
      // compares keys exactly, so "Color" and "color" stay separate groups.
      var groups = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(
        System.Linq.Enumerable.GroupBy(topics, t => string.IsNullOrWhiteSpace(t.Category) ? "Other" : t.Category),
        g => g.Key, System.StringComparer.OrdinalIgnoreCase));

      var sb = new System.Text.StringBuilder();
      sb.Append("<div class=\"crumbs\"><span class=\"kind-badge kind-topics\">Topics</span></div>\n");
      sb.Append("<article class=\"content index-page\">\n");
      sb.Append("<h1>In-Depth Topics</h1>\n");
      foreach (var group in groups)
      {
        sb.Append($"<h2 class=\"alpha-head\">{E(group.Key)}</h2>\n<ul class=\"link-list\">\n");
        foreach (var t in System.Linq.Enumerable.OrderBy(group, x => x.Title, System.StringComparer.OrdinalIgnoreCase))
          sb.Append($"<li><a href=\"{"../"}{topicUrl[t.TitleClean]}\">{E(t.Title)}</a></li>\n");
        sb.Append("</ul>\n");
      }
      sb.Append("</article>\n");
      return Shell("Topics", "topics", sb.ToString(), root: "../");
    }

    /// <summary>
    /// Component reference index grouped by category.
    /// </summary>
    public static string SpecsIndex(System.Collections.Generic.IEnumerable<DocumentationPlatform.Spec> specs)
    {
      var groups = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(
        System.Linq.Enumerable.GroupBy(specs, s => string.IsNullOrWhiteSpace(s.Category) ? "Other" : s.Category),
        g => g.Key, System.StringComparer.OrdinalIgnoreCase));

      // The specs are counted from this list. The grouping above enumerated specs separately.
      var all = System.Linq.Enumerable.ToList(specs);
      // A spec counts as authored when it has a FilePath; every other spec is counted as
      // generated.
      var authored = System.Linq.Enumerable.Count(all, s => s.FilePath is not null);

      var sb = new System.Text.StringBuilder();
      sb.Append("<div class=\"crumbs\"><span class=\"kind-badge kind-components\">Components</span></div>\n");
      sb.Append("<article class=\"content index-page\">\n");
      sb.Append("<h1>Components</h1>\n");
      sb.Append($"<p class=\"lede\">{all.Count} components, grouped as in the Grasshopper toolbar. "
                + $"<strong>{authored}</strong> have an in-depth article; the rest are generated from the component's built-in descriptions.</p>\n");

      foreach (var group in groups)
      {
        sb.Append($"<h2 class=\"alpha-head\">{E(group.Key)}</h2>\n");
        // Within each category, specs are grouped again by SubCategory, with blanks grouped under
        // an empty key.
        foreach (var sub in System.Linq.Enumerable.OrderBy(
          System.Linq.Enumerable.GroupBy(group, s => string.IsNullOrWhiteSpace(s.SubCategory) ? string.Empty : s.SubCategory),
          sg => sg.Key, System.StringComparer.OrdinalIgnoreCase))
        {
          // The empty-key group gets no heading, so specs without a subcategory are listed
          // straight under the category heading.
          if (sub.Key.Length > 0)
            sb.Append($"<h3 class=\"sub-head\">{E(sub.Key)}</h3>\n");

          sb.Append("<ul class=\"link-list columns\">\n");
          foreach (var s in System.Linq.Enumerable.OrderBy(sub, x => x.SafeName, System.StringComparer.OrdinalIgnoreCase))
          {
            // Authored specs get a dot marker and an "authored" class on the list item.
            var mark = s.FilePath is not null ? "<span class=\"authored-mark\" title=\"In-depth article\">●</span>" : string.Empty;
            var cls = s.FilePath is not null ? " class=\"authored\"" : string.Empty;
            // The file name is the spec's Id formatted with the "N" specifier, placed under specs/
            // and reached through "../".
            sb.Append($"<li{cls}><a href=\"{"../"}specs/{s.Id:N}.html\">{E(s.SafeName)}</a>{mark}</li>\n");
          }
          sb.Append("</ul>\n");
        }
      }

      sb.Append("</article>\n");
      return Shell("Components", "components", sb.ToString(), root: "../");
    }
  }
}
