using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StaticDocumentation;

/// <summary>
/// Rewrites the rich-text HTML carried by a converted page into plain HTML that a static
/// site can host: object/topic/specification references become relative links, images
/// are mirrored into the site tree, and the leftover Grasshopper abbreviation tokens are
/// expanded.
/// </summary>
internal sealed class Rewriter
{
  readonly DocumentationPlatform.Database _database;
  readonly IReadOnlyDictionary<string, string> _termUrl;
  readonly IReadOnlyDictionary<string, string> _topicUrl;
  readonly HashSet<Guid> _specGuids;
  readonly ImageCollector _images;
  readonly string _liveImagePrefix;

  /// <summary>Page files all sit one folder below the site root (<c>pages/&lt;kind&gt;/</c>).</summary>
  const string Root = "../";

  /// <summary>Optional diagnostic sink (unresolved hrefs / missing images), set by the exporter.</summary>
  internal static Action<string> DiagnosticReport;

  public Rewriter(
    DocumentationPlatform.Database database,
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

  /// <summary>Returns the rewritten HTML and the plain-text rendering used for search.</summary>
  public string Process(string html, out string plainText)
  {
    // Abbreviations are expanded first, so the later passes and the search text see the expanded
    // words.
    html = ReplaceAbbreviations(html);
    html = EditorialNote.Replace(html, string.Empty); // [[[ ... ]]] editorial notes are not published
    html = AutoNotice.Replace(html, AutoCallout);
    // Images run before hrefs; the href pass only touches term/spec/topic links, so image src
    // values are unaffected.
    html = ImgTag.Replace(html, ProcessImage);
    // Unresolved links become href="#" data-missing="1", which is the exact marker the three
    // clean-up patterns below look for.
    html = HrefAttr.Replace(html, ProcessHref);
    // Hotspots whose link could not be resolved: the unknown-object ones are removed,
    // the named ones are kept as muted items without a link. Order matters: the specific
    // clean-up must run before the generic one.
    html = DeadHotspotUnknown.Replace(html, string.Empty);
    html = DeadHotspotNamed.Replace(html, "<div class=\"hotspot-item hotspot-muted\" title=\"$1\"$2>$3");
    // Unresolved prose links: the text is still worth reading, so keep it and drop the dead link.
    html = DeadProseLink.Replace(html, "<span class=\"doc-dead\">$1</span>");

    // Search text is taken from the final HTML, so removed notes and dead hotspots never reach the
    // index.
    plainText = MakePlainText(html);
    return html;
  }

  /// <summary>
  /// Expands the Grasshopper abbreviation tokens that survive into the rich-text HTML,
  /// written out per platform version.
  /// </summary>
  static string ReplaceAbbreviations(string text)
  {
    text = text.Replace("[RMA]", "Robert TelteRa &amp; Associates");
    text = text.Replace("[ON]", "openNURBS");
    text = text.Replace("[RH]", "Rhinoceros");
    text = text.Replace("[RH8]", "Rhinoceros 8");
    text = text.Replace("[RH9]", "Rhinoceros 9");
    text = text.Replace("[RH10]", "Rhinoceros 10");
    text = text.Replace("[GH]", "Grasshopper");
    text = text.Replace("[GH1]", "Grasshopper 1");
    text = text.Replace("[GH2]", "Grasshopper 2");
    return text;
  }

  /// <summary>Wraps a live-interactable example image and points to the help-panel following tool.</summary>
  static string WrapExample(string imgTag) =>
    $"<span class=\"example-wrap\">{imgTag}"
    + $"<span class=\"example-badge\" title=\"{ExampleHint}\">Interactive in Grasshopper 2</span></span>";

  /// <summary>
  /// Used both in the example badge tooltip and as the placeholder text when an example image is
  /// missing.
  /// </summary>
  const string ExampleHint =
    "This example is interactive in Grasshopper 2’s built-in documentation — open it there to load the file onto the canvas and explore it live.";

  const string AutoCallout =
    "<div class=\"auto-note\">This page was generated from the component’s built-in descriptions. "
    + "An in-depth article has not been written for it yet.</div>";

  string ProcessImage(Match match)
  {
    string tag = match.Value;
    string src = AttrSrc.Match(tag).Groups[1].Value;
    string alt = AttrAlt.Match(tag).Groups[1].Value;

    bool isFigure = alt.StartsWith("Figure ", StringComparison.Ordinal);
    bool isTable = alt.StartsWith("Table ", StringComparison.Ordinal);
    string caption = isFigure || isTable ? "<div class=\"image-caption\">" + alt + "</div>" : string.Empty;

    // Only sources under the database image root carry an encrypted path; everything else falls
    // through unchanged at the end.
    string imageRoot = _database.ImageRoot;
    string encrypted = src.StartsWith(imageRoot, StringComparison.OrdinalIgnoreCase)
      ? src.Substring(imageRoot.Length)
      : null;

    if (encrypted != null)
    {
      string path = SafeDecrypt(encrypted);

      // Grasshopper renders some conditional icons lazily (its embedded renderer arrives
      // asynchronously), so the first build can miss a file the second build then finds.
      // While only the partial image exists, give the renderer up to a minute.
      if (path != null)
      {
        string partial = Grasshopper2.Documentation.Painter.PartialImagePath(path);
        // Polls every 100 ms for up to 60000 ms, and only while the partial file exists and the
        // final file does not.
        for (int wait = 0; wait < 60000 && !File.Exists(path) && File.Exists(partial); wait += 100)
          System.Threading.Thread.Sleep(100);
      }

      // A file name containing "file=" or an alt text starting with "Example file" marks an
      // interactive example.
      bool isExample = (path != null && Path.GetFileName(path).IndexOf("file=", StringComparison.OrdinalIgnoreCase) >= 0)
        || alt.StartsWith("Example file", StringComparison.Ordinal);

      // Transparent-background sources: serve the rgba sibling alongside the image.
      string alpha = path == null ? null : AlphaMerge.AlphaSibling(path);
      if (alpha != null)
      {
        string relA = _images.Copy(path);
        string relB = _images.Copy(alpha);
        // If either copy fails, the image falls back to the single-image path below.
        if (relA != null && relB != null)
        {
          string markup = AttrSrc.Replace(tag, "src=\"" + Root + relA + "\"")
            .Replace("<img", "<img class=\"alpha-img\" loading=\"lazy\" data-alpha=\"" + Root + relB + "\"");
          return markup + caption;
        }
      }

      // A "Table …" is authored as <img> tags; our renderer cannot show them, and any
      // actual data always lives in a neighbouring text span — so just drop the fake.
      if (isTable)
        return caption;

      string copied = path == null ? null : _images.Copy(path);
      if (copied != null)
      {
        string local = AttrSrc.Replace(tag, "src=\"" + Root + copied + "\"");
        // Only "obj=" images whose PNG header can be read get the sizing. For example, a 96×64
        // file is declared as 24×16, with Math.Max keeping each side at least 1.
        if (Path.GetFileName(path).StartsWith("obj=", StringComparison.OrdinalIgnoreCase)
          && TryReadPngSize(path, out int width, out int height))
        {
          // The component pictures are deliberately 4x supersamples, and a plain <img>
          // shows them at full resolution. Declare the logical size and serve the true
          // resolution as a 4x candidate.
          local = local.Replace("<img",
            $"<img srcset=\"{Root}{copied} {4}x\" width=\"{Math.Max(1, width / 4)}\" " +
            $"height=\"{Math.Max(1, height / 4)}\"");
        }
        return isExample ? WrapExample(local) + caption : local + caption;
      }

      // Reached only when no local copy could be made; the report includes the decrypted path when
      // there is one.
      DiagnosticReport?.Invoke("  MISSING IMAGE: alt=\"" + alt + "\" path=" + (path ?? "(undecryptable)"));

      if (isTable)
        return caption; // authored as <img>, not a real image — data lives beside it

      // Images missing from the export: point at the live image source instead.
      if (_liveImagePrefix != null)
      {
        // The encrypted fragment is URL-encoded before it is appended to the live prefix.
        string url = _liveImagePrefix + WebUtility.UrlEncode(encrypted);
        string remote = AttrSrc.Replace(tag, "src=\"" + url + "\"");
        if (!remote.Contains("loading=")) remote = remote.Replace("<img", "<img loading=\"lazy\"");
        return remote + caption;
      }

      // Genuinely absent everywhere (a demo file that was never on disk, or a
      // decorative glyph with no file form): say so explicitly rather than leaving an
      // empty gap, and keep the caption.
      if (isExample)
        return "<div class=\"example-missing\">" + ExampleHint + "</div>" + caption;

      if (isFigure)
        return "<figure class=\"missing-image\"><span class=\"missing-badge\">Illustration unavailable</span></figure>" + caption;

      // untitled, transient glyphs (status icons etc.): an empty box shows nothing.
      return "<span class=\"missing-icon\" title=\"" + alt + "\"></span>";
    }

    // Anything else (e.g. an external URL) passes through untouched.
    return tag + caption;
  }

  /// <summary>
  /// Any decryption failure yields null, which the caller treats as a missing image.
  /// </summary>
  string SafeDecrypt(string encrypted)
  {
    try
    {
      return DocumentationPlatform.Database.DecryptUri(encrypted);
    }
    catch
    {
      return null;
    }
  }

  /// <summary>Reads a PNG's pixel size straight from its IHDR chunk (no GDI, cross-platform).</summary>
  static bool TryReadPngSize(string path, out int width, out int height)
  {
    width = height = 0;
    try
    {
      // 24 bytes cover the 8-byte signature, the 4-byte chunk length, the 4-byte chunk type and
      // the two 4-byte sizes at offsets 16 and 20.
      byte[] header = new byte[24];
      using (var stream = File.OpenRead(path))
      {
        if (stream.Read(header, 0, header.Length) < header.Length) return false;
      }
      // PNG signature, then the IHDR chunk stores width and height big-endian.
      if (header[0] != 0x89 || header[1] != 0x50 || header[2] != 0x4E || header[3] != 0x47) return false;
      width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
      height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
      // A zero or negative size (high bit set) is rejected, so callers never divide an invalid
      // size.
      return width > 0 && height > 0;
    }
    catch
    {
      return false;
    }
  }

  string ProcessHref(Match match)
  {
    // The kind is lower-cased because the pattern matches case-insensitively.
    string kind = match.Groups[1].Value.ToLowerInvariant();
    string key = match.Groups[2].Value;

    // Everything from the first '?' is presentation, not the page key.
    int query = key.IndexOf('?');
    if (query >= 0) key = key.Substring(0, query);

    string relative = null;
    switch (kind)
    {
      case "term":
        // Term keys are looked up unescaped. Topic keys are unescaped and then cleaned the same
        // way topic ids are built.
        if (_termUrl.TryGetValue(SafeUnescape(key), out string t)) relative = Root + t;
        break;
      case "topic":
        if (_topicUrl.TryGetValue(CleanTopic(SafeUnescape(key)), out string p)) relative = Root + p;
        break;
      case "spec":
        // Keep only the hex digits; the first 32 of them form the spec guid.
        string hex = new string(Array.FindAll(key.ToCharArray(), Uri.IsHexDigit));
        // Non-hex characters are dropped first, so dashed or braced guid forms parse the same.
        // Fewer than 32 hex digits cannot form a guid and are reported as unparseable.
        if (hex.Length >= 32 && Guid.TryParse(hex.Substring(0, 32), out Guid id))
        {
          // Spec pages are named by the guid in N format (32 hex digits, no dashes).
          if (_specGuids.Contains(id)) relative = $"{Root}specs/{id:N}.html";
          else if (DiagnosticReport != null)
          {
            // Diagnostic: which object this guid belongs to, and why it got no page
            // (a live proxy the collector skipped, or a retired guid with no proxy left).
            string why;
            // The proxy lookup is only for the diagnostic, so any failure is recorded and never
            // stops the rewrite.
            try
            {
              var proxy = Grasshopper2.Framework.ObjectProxies.FindById(id);
              why = proxy is null ? "no proxy with this id" : $"proxy '{proxy.Nomen.Name}' rank={proxy.Nomen.Rank}";
            }
            catch (Exception ex)
            {
              why = "lookup failed: " + ex.GetType().Name;
            }
            DiagnosticReport($"  UNRESOLVED spec://{id:D} -> {why}");
          }
        }
        else
        {
          DiagnosticReport?.Invoke($"  UNPARSEABLE spec href: \"{key}\" (hex digits found: {hex.Length})");
        }
        break;
    }

    // Every unresolved link gets this same marker, which the dead-link clean-up passes depend on.
    return relative == null ? "href=\"#\" data-missing=\"1\"" : "href=\"" + relative + "\"";
  }

  /// <summary>Undoes the escapes ("0z" -> "0", "0w" -> space, "0a" -> "*", ...).</summary>
  static string SafeUnescape(string url)
  {
    // Without any '0' there is nothing to unescape, so the input is returned as is.
    if (string.IsNullOrEmpty(url) || url.IndexOf('0') < 0) return url;
    var sb = new StringBuilder(url.Length);
    for (int i = 0; i < url.Length; i++)
    {
      // A trailing '0', or a '0' before an unknown code, is kept literally. For example, "a0wb0z"
      // becomes "a b0".
      if (url[i] == '0' && i + 1 < url.Length)
      {
        int index = Array.IndexOf(EscCodes, url[i + 1]);
        if (index >= 0)
        {
          sb.Append(EscChars[index]);
          i++;
          continue;
        }
      }
      sb.Append(url[i]);
    }
    return sb.ToString();
  }

  /// <summary>Topic ids are titles with everything but letters, digits and underscores stripped.</summary>
  static string CleanTopic(string title)
  {
    var sb = new System.Text.StringBuilder(title.Length);
    foreach (char c in title)
      if (char.IsLetterOrDigit(c) || c == '_')
        sb.Append(c);
    return sb.ToString();
  }

  static string MakePlainText(string html)
  {
    string text = TagStrip.Replace(html, " ");
    text = WebUtility.HtmlDecode(text);
    text = Whitespace.Replace(text, " ").Trim();
    // The excerpt is capped at 400 characters to keep the search index small.
    return text.Length > 400 ? text.Substring(0, 400) : text;
  }

  /// <summary>
  /// The term/topic/spec escape tables: a '0' followed by a code letter stands for the
  /// character at the same index.
  /// </summary>
  static readonly char[] EscChars = { '0', ' ', '*', '%', '-', '+', '=', '\'' };
  /// <summary>
  /// Must stay index-aligned with EscChars.
  /// </summary>
  static readonly char[] EscCodes = { 'z', 'w', 'a', 'p', 'h', 'o', 'e', 'q' };

  /// <summary>
  /// The pattern is lazy up to the first '&gt;', so an attribute value containing '&gt;' would cut
  /// the tag short.
  /// </summary>
  static readonly Regex ImgTag = new Regex("<img\\b[^>]*?/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
  static readonly Regex HrefAttr = new Regex("href=\"(term|spec|topic)://([^\"]*)\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);
  static readonly Regex AttrSrc = new Regex("src=\"([^\"]*)\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);
  static readonly Regex AttrAlt = new Regex("alt=\"([^\"]*)\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);
  static readonly Regex TagStrip = new Regex("<[^>]+>", RegexOptions.Compiled);
  static readonly Regex Whitespace = new Regex("\\s+", RegexOptions.Compiled);
  /// <summary>
  /// Singleline lets a note span several lines; the lazy match stops at the first closing brackets,
  /// and leading whitespace is removed along with the note.
  /// </summary>
  static readonly Regex EditorialNote = new Regex(@"\s*\[\[\[.*?\]\]\]", RegexOptions.Compiled | RegexOptions.Singleline);
  static readonly Regex DeadHotspotUnknown = new Regex(
    "<div class=\"hotspot-item\" title=\"Open the specification for the unknown object\\.\"[^>]*>\\s*\\d+\\s*<a class=\"hot-link\" href=\"#\" data-missing=\"1\"></a>\\s*</div>\\s*",
    RegexOptions.Compiled | RegexOptions.Singleline);
  static readonly Regex DeadHotspotNamed = new Regex(
    @"<div class=""hotspot-item"" title=""Open the specification for (?:the )?([^""<>]+?)\.""([^>]*)>(\s*\d+\s*)<a class=""hot-link"" href=""#"" data-missing=""1""></a>",
    RegexOptions.Compiled | RegexOptions.Singleline);
  static readonly Regex DeadProseLink = new Regex(
    "<a class=\"doc-link[^\"]*\" href=\"#\" data-missing=\"1\">(.*?)</a>",
    RegexOptions.Compiled | RegexOptions.Singleline);
  static readonly Regex AutoNotice = new Regex(
    "<p>\\s*\u26A0\uFE0F?\\s*(?:<em>)?\\s*This content is auto-generated from tooltips\\.?\\s*(?:</em>)?\\s*\u26A0\uFE0F?\\s*</p>",
    RegexOptions.Compiled | RegexOptions.Singleline);
}
