using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace StaticDocumentation;

/// <summary>
/// Where each item's source comes from: maps the spec ids found in the repository's
/// C# sources to the class and the self-documenting constructor that follow them.
/// </summary>
internal static class SourceIndex
{
  // An IoId guid followed by the item's own identity, within a couple of kilobytes:
  // the identity can be a self-documenting constructor (new Nomen("Name", ...,
  // "Chapter", ...)) or the class declaration the item is defined in. Plain literals
  // only: verbatim and interpolated strings are skipped.
  static readonly Regex IoId = new Regex(
    @"IoId\(""([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})""\)",
    RegexOptions.Compiled);

  /// <summary>
  /// Captures the first argument as the name, skips the second, and captures the optional third and
  /// fourth. Only groups 1 and 2 are read, so here group 2 is the third argument.
  /// </summary>
  static readonly Regex Nomen = new Regex(
    @"new\s+Nomen\s*\(\s*""((?:[^""\\]|\\.)*)""\s*,\s*""(?:[^""\\]|\\.)*""\s*(?:,\s*""((?:[^""\\]|\\.)*)""\s*)?(?:,\s*""((?:[^""\\]|\\.)*)"")?",
    RegexOptions.Compiled);

  static readonly Regex ClassDecl = new Regex(
    @"\bclass\s+([A-Za-z_][A-Za-z0-9_]*)", RegexOptions.Compiled);

  /// <summary>
  /// Builds the <c>spec guid → source entry</c> map by reading the repository sources.
  /// First occurrence of a guid wins. Only entries with a class name and/or a Nomen
  /// name are kept.
  /// </summary>
  public static Dictionary<Guid, SourceEntry> Build(string repoRoot)
  {
    // Guids that are seen but have no usable identity are not added, so a later occurrence of the
    // same guid can still fill them in.
    var result = new Dictionary<Guid, SourceEntry>();

    // Only these two top-level folders are scanned; a missing folder is skipped.
    foreach (string folder in new[] { "Components", "Grasshopper2" })
    {
      string path = Path.Combine(repoRoot, folder);
      if (!Directory.Exists(path)) continue;

      foreach (string file in EnumerateCs(path))
      {
        string text;
        // Unreadable files are skipped without stopping the build.
        try { text = File.ReadAllText(file); }
        catch { continue; }

        // Most sources never mention IoId; skipping them before doing any matching
        // work keeps the build fast.
        if (text.IndexOf("IoId(", StringComparison.Ordinal) < 0) continue;

        foreach (Match match in IoId.Matches(text))
        {
          if (!Guid.TryParse(match.Groups[1].Value, out Guid guid)) continue;
          if (result.ContainsKey(guid)) continue;

          // The item's identity normally follows its guid shortly after (self-documenting
          // constructor or class declaration); look at a short window only.
          int start = match.Index;
          // The window starts at the IoId match and is capped at 2000 characters or the end of the
          // text, whichever comes first.
          string window = text.Substring(start, Math.Min(2000, text.Length - start));

          var entry = new SourceEntry();

          // Takes the first class declaration after the guid, which may belong to a following item
          // if the guid's own class comes earlier.
          Match declaration = ClassDecl.Match(window);
          if (declaration.Success) entry.Name = declaration.Groups[1].Value;

          Match nomen = Nomen.Match(window);
          if (nomen.Success)
          {
            entry.NomenName = Unescape(nomen.Groups[1].Value);
            if (nomen.Groups[2].Success) entry.NomenChapter = Unescape(nomen.Groups[2].Value);
          }

          if (!string.IsNullOrWhiteSpace(entry.Name) || !string.IsNullOrWhiteSpace(entry.NomenName))
            result[guid] = entry;
        }
      }
    }

    return result;
  }

  static IEnumerable<string> EnumerateCs(string dir)
  {
    IEnumerable<string> files;
    try { files = Directory.EnumerateFiles(dir, "*.cs", SearchOption.AllDirectories); }
    catch { yield break; }

    foreach (string file in files)
    {
      // Build-output folders are excluded so generated copies of sources are not indexed.
      if (file.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}")
        || file.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}"))
        continue;
      yield return file;
    }
  }

  /// <summary>
  /// Undoes only escaped quotes and backslashes; other escape sequences stay as written.
  /// </summary>
  static string Unescape(string s) => s?.Replace("\\\"", "\"").Replace("\\\\", "\\");
}

internal sealed class SourceEntry
{
  public string Name;       // class identity, e.g. Number_1065fcab…
  public string NomenName;  // human name from the self-documenting constructor, if any
  public string NomenChapter;

  /// <summary>
  /// Falls back to the prettified class name when the source has no Nomen name.
  /// </summary>
  public string DisplayName => string.IsNullOrWhiteSpace(NomenName)
    ? Util.PrettifyIdentifier(Name)
    : NomenName;

  /// <summary>
  /// Items without a chapter are grouped under "Other".
  /// </summary>
  public string Chapter => string.IsNullOrWhiteSpace(NomenChapter) ? "Other" : NomenChapter;
}
