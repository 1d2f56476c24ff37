/*
 * Turns the documentation database into a static HTML site. RepoPaths locates the source folders.
 * Rewriter cleans each rendered HTML fragment, copying its images through a shared ImageCollector
 * and resolving custom term, topic and spec links through URL maps. Template wraps the results in
 * a common page shell and builds the home and index pages. SourceIndex scans C# sources to map
 * IoId GUIDs to class and Nomen names, and SearchEntry serializes compact records for the
 * client-side search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using DocumentationPlatform;

namespace DocStaticSite
{
  internal static class RepoPaths
  {
    /// <summary>
    /// Walks up from the executable folder, at most 12 levels, until a folder containing
    /// Grasshopper2Documentation/English is found; otherwise falls back to four levels above the
    /// executable folder.
    /// </summary>
    public static string FindRepoRoot()
    {
      string dir = AppContext.BaseDirectory;
      for (int i = 0; i < 12 && dir != null; i++)
      {
        if (Directory.Exists(Path.Combine(dir, "Grasshopper2Documentation", "English")))
          return dir;
        // BaseDirectory usually ends with a separator, and GetDirectoryName of "C:\a\b\" returns
        // "C:\a\b", the same folder, so trimming is what makes each step go up one level; at a
        // drive root it returns null and the loop ends.
        dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
      }
      return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
    }
    public static string EnglishFolder(string repoRoot) =>
      Path.Combine(repoRoot, "Grasshopper2Documentation", "English");
    public static string ApiFolder(string repoRoot) => Path.Combine(repoRoot, "api");
  }

  /// <summary>
  /// Copies referenced image files into one flat output folder and hands back site-relative
  /// "images/…" paths, counting successes and failures for reporting.
  /// </summary>
  internal sealed class ImageCollector
  {
    private readonly string _outImages;
    /// <summary>
    /// Keyed by source path, case-insensitively, so an image referenced from many pages is copied
    /// once and later calls return the same relative path.
    /// </summary>
    private readonly Dictionary<string, string> _copied = new(StringComparer.OrdinalIgnoreCase);
    public int Copied { get; private set; }
    public int Missing { get; private set; }

    public ImageCollector(string outImages) { _outImages = outImages; }

    public string Copy(string sourcePath)
    {
      if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
      {
        Missing++;
        return null;
      }
      // A PNG that AlphaMerge.PngIsBlankRgba flags is counted as missing rather than copied.
      if (sourcePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase) &&
          AlphaMerge.PngIsBlankRgba(sourcePath))
      {
        Missing++;
        return null;
      }
      if (_copied.TryGetValue(sourcePath, out string existing))
        return existing;
      Directory.CreateDirectory(_outImages);
      string name = Path.GetFileName(sourcePath);
      string dest = Path.Combine(_outImages, name);
      int n = 2;
      // Name collisions get a numeric suffix: a second distinct "icon.png" becomes "icon-2.png",
      // then "icon-3.png"; the loop stops at a free name or at a destination whose length matches
      // the source, which is then overwritten.
      while (File.Exists(dest) && !SameFile(sourcePath, dest))
      {
        name = Path.GetFileNameWithoutExtension(sourcePath) + "-" + (n++) + Path.GetExtension(sourcePath);
        dest = Path.Combine(_outImages, name);
      }
      try { File.Copy(sourcePath, dest, overwrite: true); }
      catch { Missing++; return null; }
      string relative = "images/" + name;
      _copied[sourcePath] = relative;
      Copied++;
      return relative;
    }

    /// <summary>
    /// Compares only file lengths; any IO error counts as different, which moves the search on to
    /// the next suffix.
    /// </summary>
    private static bool SameFile(string a, string b)
    {
      try { return new FileInfo(a).Length == new FileInfo(b).Length; } catch { return false; }
    }
  }

  /// <summary>
  /// Rewrites one rendered HTML fragment for the static site: expands abbreviations, relocates
  /// images, resolves custom link schemes and derives a plain-text excerpt for search.
  /// </summary>
  internal sealed class Rewriter
  {
    private readonly Database _database;
    private readonly IReadOnlyDictionary<string, string> _termUrl;
    private readonly IReadOnlyDictionary<string, string> _topicUrl;
    private readonly HashSet<Guid> _specGuids;
    private readonly ImageCollector _images;
    private readonly string _liveImagePrefix;

    private static readonly Regex ImgTag = new(@"<img\b[^>]*?/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex HrefAttr = new(@"href=""(term|spec|topic)://([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex AttrSrc = new(@"src=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex AttrAlt = new(@"alt=""([^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex LocalHost = new(@"^https?://localhost:-?\d+/(.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex TagStrip = new(@"<[^>]+>", RegexOptions.Compiled);
    private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);
    /// <summary>
    /// Parallel tables for SafeUnescape: a '0' followed by EscCodes[i] stands for EscChars[i], so
    /// "0w" yields a space and "0z" yields a literal '0'.
    /// </summary>
    private static readonly char[] EscChars = { '0', ' ', '*', '%', '-', '+', '=', '\'' };
    private static readonly char[] EscCodes = { 'z', 'w', 'a', 'p', 'h', 'o', 'e', 'q' };
    /// <summary>
    /// Prefix prepended to every rewritten link and image path because these pages sit one folder
    /// below the site root.
    /// </summary>
    private const string Root = "../";

    public Rewriter(
      Database database,
      IReadOnlyDictionary<string, string> termUrl,
      IReadOnlyDictionary<string, string> topicUrl,
      HashSet<Guid> specGuids,
      ImageCollector images,
      string liveImagePrefix = null)
    {
      _database = database;
      _termUrl = termUrl;
      _topicUrl = topicUrl;
      _specGuids = specGuids;
      _images = images;
      _liveImagePrefix = liveImagePrefix;
    }

    /// <summary>
    /// Abbreviations are expanded first so the later regex passes and the plain text see the
    /// expanded wording; the plain text is taken last, from the fully rewritten HTML.
    /// </summary>
    public string Process(string html, out string plainText)
    {
      html = ReplaceAbbreviations(html);
      html = ImgTag.Replace(html, ProcessImage);
      html = HrefAttr.Replace(html, ProcessHref);
      plainText = MakePlainText(html);
      return html;
    }

    private static string ReplaceAbbreviations(string text)
    {
      // Each token is bracketed, so "[RH]" never matches inside "[RH8]" and the replacement order
      // does not matter.
      text = text.Replace("[RMA]", "Altalix TelteRa &amp; Associates");
      text = text.Replace("[ON]", "OpenNurbs");
      text = text.Replace("[RH]", "Rhinoceros");
      text = text.Replace("[RH8]", "Rhinoceros 8");
      text = text.Replace("[RH9]", "Rhinoceros 9");
      text = text.Replace("[RH10]", "Rhinoceros 10");
      text = text.Replace("[GH]", "Grasshopper");
      text = text.Replace("[GH1]", "Grasshopper 1");
      text = text.Replace("[GH2]", "Grasshopper 2");
      return text;
    }

    /// <summary>
    /// Only images whose src points at localhost are touched; every other img tag is kept as is,
    /// with a caption appended when its alt starts with "Figure " or "Table ".
    /// </summary>
    private string ProcessImage(Match match)
    {
      string original = match.Value;
      string src = AttrSrc.Match(original).Groups[1].Value;
      string alt = AttrAlt.Match(original).Groups[1].Value;
      bool figure = alt.StartsWith("Figure ", StringComparison.Ordinal);
      bool table = alt.StartsWith("Table ", StringComparison.Ordinal);
      string captionHtml = figure || table ? "<div class=\"image-caption\">" + alt + "</div>" : string.Empty;

      Match local = LocalHost.Match(src);
      if (local.Success)
      {
        // The path after the host and port is handed to Database.DecryptUri to get a file path;
        // any failure leaves sourcePath null, skipping straight to the fallbacks.
        string sourcePath = SafeDecrypt(local.Groups[1].Value);

        string alpha = sourcePath == null ? null : AlphaMerge.AlphaSibling(sourcePath);
        string paired;
        if (alpha != null)
        {
          // When an alpha sibling exists and both copies succeed, the tag gets the "alpha-img"
          // class and a data-alpha attribute with the second image's path.
          string baseRel = _images.Copy(sourcePath);
          string alphaRel = _images.Copy(alpha);
          if (baseRel != null && alphaRel != null)
          {
            string swapped = AttrSrc.Replace(original, "src=\"" + Root + baseRel + "\"");
            return swapped
              .Replace("<img", "<img class=\"alpha-img\" loading=\"lazy\" data-alpha=\"" + Root + alphaRel + "\"")
              + captionHtml;
          }
        }
        // If the paired copy failed, the base image is tried alone; when its first copy succeeded
        // this returns the cached path from ImageCollector.
        paired = sourcePath == null ? null : _images.Copy(sourcePath);
        if (paired != null)
        {
          string replaced = AttrSrc.Replace(original, "src=\"" + Root + paired + "\"");
          return replaced + captionHtml;
        }

        // An uncopyable table image is dropped, leaving only its caption.
        if (table)
          return captionHtml;

        if (_liveImagePrefix != null)
        {
          // With a live prefix, the original encoded path segment is URL-encoded and appended to
          // it, so the browser fetches the image from that address instead; lazy loading is added
          // unless a loading attribute already exists.
          string liveSrc = _liveImagePrefix + WebUtility.UrlEncode(local.Groups[1].Value);
          string replaced = AttrSrc.Replace(original, "src=\"" + liveSrc + "\"");
          if (!replaced.Contains("loading=")) replaced = replaced.Replace("<img", "<img loading=\"lazy\"");
          return replaced + captionHtml;
        }

        // The last resort is a placeholder: a badge for figures, otherwise an empty span whose
        // title is the alt text.
        if (figure)
          return "<figure class=\"missing-image\"><span class=\"missing-badge\">"
            + "Image rendered by Grasshopper — not available in the static site"
            + "</span></figure>" + captionHtml;
        return "<span class=\"missing-icon\" title=\"" + alt + "\"></span>";
      }

      return original + captionHtml;
    }

    private string SafeDecrypt(string encrypted)
    {
      try { return Database.DecryptUri(encrypted); }
      catch { return null; }
    }

    /// <summary>
    /// Replaces the whole href attribute; any query after '?' is ignored, and an unresolved link
    /// becomes href="#" marked with data-missing="1".
    /// </summary>
    private string ProcessHref(Match match)
    {
      string kind = match.Groups[1].Value.ToLowerInvariant();
      string body = match.Groups[2].Value;
      int q = body.IndexOf('?');
      if (q >= 0) body = body.Substring(0, q);

      string target = null;
      switch (kind)
      {
        case "term":
          if (_termUrl.TryGetValue(SafeUnescape(body), out string termHref))
            target = Root + termHref;
          break;
        case "topic":
          if (_topicUrl.TryGetValue(CleanTopic(SafeUnescape(body)), out string topicHref))
            target = Root + topicHref;
          break;
        case "spec":
          string hex = new string(Array.FindAll(body.ToCharArray(), Uri.IsHexDigit));
          if (hex.Length >= 32 && Guid.TryParse(hex.Substring(0, 32), out Guid guid) && _specGuids.Contains(guid))
            target = Root + "specs/" + guid.ToString("N") + ".html";
          break;
      }

      return target == null ? "href=\"#\" data-missing=\"1\"" : "href=\"" + target + "\"";
    }

    private static string SafeUnescape(string url)
    {
      // A string without any '0' cannot contain an escape and is returned unchanged.
      if (string.IsNullOrEmpty(url) || url.IndexOf('0') < 0) return url;
      StringBuilder sb = new(url.Length);
      for (int i = 0; i < url.Length; i++)
      {
        // A '0' that is last, or followed by a character outside EscCodes, is copied literally;
        // for "Data0wTree" the pair "0w" becomes a space, giving "Data Tree".
        if (url[i] == '0' && i + 1 < url.Length)
        {
          int idx = Array.IndexOf(EscCodes, url[i + 1]);
          if (idx >= 0) { sb.Append(EscChars[idx]); i++; continue; }
        }
        sb.Append(url[i]);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Keeps only letters, digits and underscores, so "Data Trees (Advanced)" becomes
    /// "DataTreesAdvanced" before the topic lookup.
    /// </summary>
    private static string CleanTopic(string title)
    {
      StringBuilder sb = new(title.Length);
      foreach (char c in title)
        if (char.IsLetterOrDigit(c) || c == '_') sb.Append(c);
      return sb.ToString();
    }

    /// <summary>
    /// Tags become spaces so adjacent words don't merge, entities are decoded, whitespace runs
    /// collapse to one space, and the result is capped at 400 characters.
    /// </summary>
    private static string MakePlainText(string html)
    {
      string text = TagStrip.Replace(html, " ");
      text = WebUtility.HtmlDecode(text);
      text = Whitespace.Replace(text, " ").Trim();
      return text.Length > 400 ? text.Substring(0, 400) : text;
    }
  }

  /// <summary>
  /// One search record; System.Text.Json writes the property names as keys, so each entry
  /// serializes as {"t":title,"k":kind,"u":url,"x":text}, kept short to shrink the index.
  /// </summary>
  internal sealed class SearchEntry
  {
    public string t { get; }
    public string k { get; }
    public string u { get; }
    public string x { get; }
    public SearchEntry(string title, string kind, string url, string text)
    {
      t = title; k = kind; u = url; x = text;
    }
    public static string ToJson(IEnumerable<SearchEntry> entries) =>
      JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = false });
  }

  /// <summary>
  /// Maps IoId GUIDs found in C# sources to the class name and Nomen arguments that follow them.
  /// </summary>
  internal static class SourceIndex
  {
    private static readonly Regex IoId = new(
      @"IoId\(""([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})""\)",
      RegexOptions.Compiled);
    /// <summary>
    /// Captures the first string argument as group 1, skips the second, and captures the optional
    /// third and fourth as groups 2 and 3; escaped quotes inside the strings are allowed.
    /// </summary>
    private static readonly Regex Nomen = new(
      @"new\s+Nomen\s*\(\s*""((?:[^""\\]|\\.)*)""\s*,\s*""(?:[^""\\]|\\.)*""" +
      @"\s*(?:,\s*""((?:[^""\\]|\\.)*)""\s*)?(?:,\s*""((?:[^""\\]|\\.)*)"")?",
      RegexOptions.Compiled);
    private static readonly Regex ClassDecl = new(
      @"\bclass\s+([A-Za-z_][A-Za-z0-9_]*)", RegexOptions.Compiled);

    public static Dictionary<Guid, ApiEntry> Build(string repoRoot)
    {
      var result = new Dictionary<Guid, ApiEntry>();
      foreach (string folder in new[] { "Components", "Grasshopper2" })
      {
        string dir = Path.Combine(repoRoot, folder);
        if (!Directory.Exists(dir)) continue;
        foreach (string file in EnumerateCs(dir))
        {
          string contents;
          try { contents = File.ReadAllText(file); } catch { continue; }
          // Files without "IoId(" are skipped before the more expensive regex scan.
          if (contents.IndexOf("IoId(", StringComparison.Ordinal) < 0) continue;
          foreach (Match m in IoId.Matches(contents))
          {
            if (!Guid.TryParse(m.Groups[1].Value, out Guid id)) continue;
            // The first occurrence of a GUID wins; later duplicates, even in other files, are
            // ignored.
            if (result.ContainsKey(id)) continue;

            int start = m.Index;
            // Only the next 2000 characters after the IoId are searched, so the first class
            // declaration and first Nomen call in that window are taken as belonging to it, e.g.
            // an attribute directly above "class Foo" whose constructor passes new Nomen("Foo",
            // "…", "Maths") yields Name "Foo", NomenName "Foo" and NomenChapter "Maths".
            string tail = contents.Substring(start, Math.Min(2000, contents.Length - start));
            var entry = new ApiEntry();
            Match cm = ClassDecl.Match(tail);
            if (cm.Success) entry.Name = cm.Groups[1].Value;
            Match nm = Nomen.Match(tail);
            if (nm.Success)
            {
              entry.NomenName = Unescape(nm.Groups[1].Value);
              if (nm.Groups[2].Success)
                entry.NomenChapter = Unescape(nm.Groups[2].Value);
            }
            // Entries with neither a class name nor a Nomen name are discarded.
            if (!string.IsNullOrWhiteSpace(entry.Name) ||
                !string.IsNullOrWhiteSpace(entry.NomenName))
              result[id] = entry;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// An unreadable directory yields no files instead of throwing; build output under obj and bin
    /// folders is excluded.
    /// </summary>
    private static IEnumerable<string> EnumerateCs(string dir)
    {
      IEnumerable<string> files;
      try { files = Directory.EnumerateFiles(dir, "*.cs", SearchOption.AllDirectories); }
      catch { yield break; }
      foreach (string f in files)
      {
        if (f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar)) continue;
        if (f.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar)) continue;
        yield return f;
      }
    }

    /// <summary>
    /// Undoes only the \" and \\ escapes of a C# string literal; other escapes stay as written.
    /// </summary>
    private static string Unescape(string s) =>
      s?.Replace(@"\""", "\"").Replace(@"\\", @"\");
  }

  internal static class Template
  {
    /// <summary>
    /// When set, replaces the default favicon path for every page, regardless of page depth.
    /// </summary>
    internal static string FaviconHref = null;

    /// <summary>
    /// Null is encoded as an empty string so interpolation never prints nothing-versus-null
    /// differences.
    /// </summary>
    private static string E(string s) => WebUtility.HtmlEncode(s ?? string.Empty);

    /// <summary>
    /// Wraps inner HTML, which is inserted unencoded, in the shared page layout; root is the prefix
    /// from the page to the site root, empty for the home page and "../" for pages one level down.
    /// </summary>
    public static string Shell(string docTitle, string activeSection, string inner, string root)
    {
      string Nav(string rel, string id, string label, string glyph)
      {
        // The nav link whose id equals activeSection is marked active.
        string cls = id == activeSection ? " class=\"active\"" : string.Empty;
        return $"<a href=\"{root}{rel}\"{cls}><span class=\"nav-ico\">{glyph}</span>{label}</a>";
      }

      var sb = new StringBuilder();
      sb.Append("<!DOCTYPE html>\n<html lang=\"en\">\n<head>\n");
      sb.Append("<meta charset=\"utf-8\">\n");
      sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n");
      sb.Append($"<title>{E(docTitle)} · Grasshopper 2 Docs</title>\n");
      sb.Append($"<link rel=\"icon\" href=\"{FaviconHref ?? (root + "assets/favicon.svg")}\" type=\"image/svg+xml\">\n");
      sb.Append($"<link rel=\"stylesheet\" href=\"{root}assets/site.css\">\n");
      // Runs in the head, before the body renders, so a theme saved in localStorage is applied at
      // once; the try/catch covers browsers where storage access throws.
      sb.Append($"<script>window.__DOCROOT={Js(root)};(function(){{try{{var t=localStorage.getItem('g2theme');if(t)document.documentElement.dataset.theme=t;}}catch(e){{}}}})();</script>\n");
      sb.Append("</head>\n<body>\n");

      sb.Append("<header class=\"topbar\">\n");
      sb.Append("<button class=\"hamburger\" aria-label=\"Menu\" onclick=\"document.body.classList.toggle('nav-open')\">☰</button>\n");
      sb.Append("<a class=\"brand\" href=\"" + root + "\" aria-label=\"Grasshopper 2 Documentation\"><span class=\"brand-mark\"></span>" +
        "<span class=\"wordmark\"><i class=\"y\">g</i><i class=\"y\">r</i><i class=\"y\">a</i><i class=\"y\">s</i>" +
        "<i class=\"y\">s</i><i class=\"c\">h</i><i class=\"c\">o</i><i class=\"c\">p</i><i class=\"c\">p</i>" +
        "<i class=\"p\">e</i><i class=\"p\">r</i><sub>2</sub></span></a>\n");
      sb.Append("<div class=\"search\">\n");
      sb.Append("<input id=\"search-input\" type=\"search\" placeholder=\"Search the documentation…\" autocomplete=\"off\" spellcheck=\"false\">\n");
      sb.Append("<div id=\"search-results\" class=\"search-results\" hidden></div>\n");
      sb.Append("</div>\n");
      sb.Append("<button class=\"theme-toggle\" aria-label=\"Toggle theme\" onclick=\"g2ToggleTheme()\">◐</button>\n");
      sb.Append("</header>\n");

      sb.Append("<div class=\"layout\">\n");
      sb.Append("<aside class=\"sidebar\" id=\"sidebar\">\n<nav>\n");
      sb.Append(Nav("", "home", "Home", "⌂"));
      sb.Append(Nav("terms/", "glossary", "Glossary", "A"));
      sb.Append(Nav("topics/", "topics", "Topics", "¶"));
      sb.Append(Nav("specs/", "components", "Components", "◆"));
      sb.Append("</nav>\n");
      sb.Append("<div class=\"sidebar-foot\">Grasshopper&nbsp;2 documentation, rendered as a static site.</div>\n");
      sb.Append("</aside>\n");
      sb.Append("<div class=\"scrim\" onclick=\"document.body.classList.remove('nav-open')\"></div>\n");
      sb.Append("<main class=\"main\">\n");
      sb.Append(inner);
      sb.Append("\n</main>\n");
      sb.Append("</div>\n");

      sb.Append($"<script src=\"{root}assets/site.js\"></script>\n");
      sb.Append("</body>\n</html>\n");
      return sb.ToString();
    }

    /// <summary>
    /// Makes a JavaScript string literal by escaping backslashes and double quotes, so the root
    /// value can be embedded in the inline script.
    /// </summary>
    private static string Js(string s) => "\"" + (s ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>
    /// Content page one folder below the root, with a crumb bar holding an encoded kind badge and
    /// optional subtitle; body is inserted as raw HTML.
    /// </summary>
    public static string Page(string title, string kind, string activeSection, string body, string subtitle)
    {
      string badge = $"<span class=\"kind-badge kind-{activeSection}\">{E(kind)}</span>";
      string sub = string.IsNullOrWhiteSpace(subtitle) ? string.Empty : "<span class=\"crumb-sub\">" + E(subtitle) + "</span>";
      string inner = $"<div class=\"crumbs\">{badge}{sub}</div>\n" +
        $"<article class=\"content\">\n{body}\n</article>";
      return Shell(title, activeSection, inner, root: "../");
    }

    public static string Home(int terms, int topics, int specs)
    {
      var sb = new StringBuilder();
      sb.Append("<section class=\"hero\">\n");
      sb.Append("<h1>Grasshopper&nbsp;2 Documentation</h1>\n");
      sb.Append("<p class=\"lede\">The glossary, in-depth topics and component specifications for Grasshopper&nbsp;2, rendered as a fast, searchable, offline-friendly website.</p>\n");
      sb.Append("</section>\n");

      sb.Append("<section class=\"cards\">\n");
      sb.Append(Card("terms/", "A", "Glossary", $"{terms} terms", "Definitions of the vocabulary used throughout Grasshopper, from <em>Absolute</em> to <em>Zebra</em>."));
      sb.Append(Card("topics/", "¶", "Topics", $"{topics} in-depth articles", "Longer-form explanations of core concepts such as data trees, colour models and display rules."));
      sb.Append(Card("specs/", "◆", "Components", $"{specs} specifications", "Reference pages for individual Grasshopper components and parameters."));
      sb.Append("</section>\n");

      sb.Append("<section class=\"note\">\n");
      sb.Append("<h2>About this site</h2>\n");
      sb.Append("<p>Every page is generated directly from the Grasshopper&nbsp;2 documentation source using the project's own rendering engine, so the prose, cross-links, tables and figures match what you see inside Grasshopper.</p>\n");
      sb.Append("<p>A few things depend on a running Grasshopper instance and therefore cannot appear in a purely static export: live component icons and object previews, example-file thumbnails, preset tables, and dragging example files onto the canvas. Where such an image would appear, the site shows a small placeholder instead.</p>\n");
      sb.Append("</section>\n");

      return Shell("Home", "home", sb.ToString(), root: string.Empty);
    }

    /// <summary>
    /// Title and meta are HTML-encoded, while desc is inserted raw so it can contain markup such as
    /// em tags.
    /// </summary>
    private static string Card(string href, string glyph, string title, string meta, string desc)
    {
      return $"<a class=\"card\" href=\"{href}\"><div class=\"card-ico\">{glyph}</div>" +
        $"<div class=\"card-body\"><h3>{E(title)}</h3><div class=\"card-meta\">{E(meta)}</div><p>{desc}</p></div></a>\n";
    }

    /// <summary>
    /// Every term's Word must be a key of termUrl, since the indexer throws otherwise; terms are
    /// sorted case-insensitively and grouped by first letter.
    /// </summary>
    public static string GlossaryIndex(IEnumerable<Term> terms, IReadOnlyDictionary<string, string> termUrl)
    {
      var list = terms.OrderBy(t => t.Word, StringComparer.OrdinalIgnoreCase).ToList();
      // Groups are ordered ordinally, so "#" sorts before the letters.
      var groups = list.GroupBy(t => GroupLetter(t.Word)).OrderBy(g => g.Key, StringComparer.Ordinal).ToList();

      var sb = new StringBuilder();
      sb.Append("<div class=\"crumbs\"><span class=\"kind-badge kind-glossary\">Glossary</span></div>\n");
      sb.Append("<article class=\"content index-page\">\n");
      sb.Append($"<h1>Glossary</h1>\n<p class=\"lede\">{list.Count} terms.</p>\n");
      sb.Append("<div class=\"alpha-bar\">");
      foreach (var g in groups) sb.Append($"<a href=\"#g{g.Key}\">{E(g.Key)}</a>");
      sb.Append("</div>\n");
      foreach (var g in groups)
      {
        sb.Append($"<h2 id=\"g{g.Key}\" class=\"alpha-head\">{E(g.Key)}</h2>\n");
        sb.Append("<ul class=\"link-list columns\">\n");
        foreach (var term in g)
          sb.Append($"<li><a href=\"../{termUrl[term.Word]}\">{E(term.Word)}</a></li>\n");
        sb.Append("</ul>\n");
      }
      sb.Append("</article>\n");
      return Shell("Glossary", "glossary", sb.ToString(), root: "../");
    }

    private static string GroupLetter(string word)
    {
      // Requires a word with at least one non-space character, since indexing an empty trimmed
      // string throws; non-letters such as "3D" fall into "#".
      char c = char.ToUpperInvariant(word.TrimStart()[0]);
      return char.IsLetter(c) ? c.ToString() : "#";
    }

    /// <summary>
    /// Topics without a category are grouped under "Other"; each topic's TitleClean must be a key
    /// of topicUrl or the indexer throws.
    /// </summary>
    public static string TopicsIndex(IEnumerable<Topic> topics, IReadOnlyDictionary<string, string> topicUrl)
    {
      var groups = topics.GroupBy(t => string.IsNullOrWhiteSpace(t.Category) ? "Other" : t.Category)
        .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase).ToList();
      var sb = new StringBuilder();
      sb.Append("<div class=\"crumbs\"><span class=\"kind-badge kind-topics\">Topics</span></div>\n");
      sb.Append("<article class=\"content index-page\">\n");
      sb.Append("<h1>In-Depth Topics</h1>\n");
      foreach (var g in groups)
      {
        sb.Append($"<h2 class=\"alpha-head\">{E(g.Key)}</h2>\n");
        sb.Append("<ul class=\"link-list\">\n");
        foreach (var t in g.OrderBy(t => t.Title, StringComparer.OrdinalIgnoreCase))
          sb.Append($"<li><a href=\"../{topicUrl[t.TitleClean]}\">{E(t.Title)}</a></li>\n");
        sb.Append("</ul>\n");
      }
      sb.Append("</article>\n");
      return Shell("Topics", "topics", sb.ToString(), root: "../");
    }

    /// <summary>
    /// Links each spec by its Id in "N" format, matching the spec file names ProcessHref targets;
    /// specs is enumerated twice, once to count and once to group.
    /// </summary>
    public static string SpecsIndex(IEnumerable<Spec> specs)
    {
      var groups = specs.GroupBy(s => string.IsNullOrWhiteSpace(s.Category) ? "Other" : s.Category)
        .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase).ToList();
      var sb = new StringBuilder();
      sb.Append("<div class=\"crumbs\"><span class=\"kind-badge kind-components\">Components</span></div>\n");
      sb.Append("<article class=\"content index-page\">\n");
      sb.Append("<h1>Component Specifications</h1>\n");
      sb.Append($"<p class=\"lede\">{specs.Count()} authored specifications.</p>\n");
      foreach (var g in groups)
      {
        sb.Append($"<h2 class=\"alpha-head\">{E(g.Key)}</h2>\n");
        sb.Append("<ul class=\"link-list columns\">\n");
        foreach (var s in g.OrderBy(s => s.SafeName, StringComparer.OrdinalIgnoreCase))
          sb.Append($"<li><a href=\"../specs/{s.Id:N}.html\">{E(s.SafeName)}</a></li>\n");
        sb.Append("</ul>\n");
      }
      sb.Append("</article>\n");
      return Shell("Components", "components", sb.ToString(), root: "../");
    }
  }
}
