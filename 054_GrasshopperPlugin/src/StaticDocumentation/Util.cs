//
// Small text helpers shared by the static-site export: URL slugs and
// readable labels made from identifiers.
//
using System;
using System.Collections.Generic;

namespace StaticDocumentation
{
  internal static class Util
  {
    /// <summary>
    /// Build a URL-safe file-name component from a (usually already cleaned) title.
    /// </summary>
    public static string Slugify(string text)
    {
      // text must not be null; an input with no letters or digits yields "item".
      var sb = new System.Text.StringBuilder(text.Length);
      var lastWasDash = false;

      foreach (var ch in text.Trim().ToLowerInvariant())
      {
        if (char.IsLetterOrDigit(ch))
        {
          sb.Append(ch);
          lastWasDash = false;
        }
        else if (!lastWasDash && sb.Length > 0)
        {
          sb.Append('-');
          lastWasDash = true;
        }
      }

      // Removes the one trailing dash a final separator can leave.
      var slug = sb.ToString().Trim('-');
      return slug.Length > 0 ? slug : "item";
    }

    /// <summary>
    /// Like <see cref="Slugify"/>, but guaranteed not to collide with anything
    /// already handed out (adds a numeric suffix when needed).
    /// </summary>
    public static string UniqueSlug(string text, HashSet<string> used)
    {
      var baseSlug = Slugify(text);
      var candidate = baseSlug;
      var i = 2;

      // HashSet.Add returns false for a taken slug, and the accepted slug is recorded in used.
      // Repeats of "Foo" give "foo", "foo-2", "foo-3".
      while (!used.Add(candidate))
        candidate = $"{baseSlug}-{i++}";

      return candidate;
    }

    /// <summary>
    /// Turn an identifier into a readable label:
    /// <c>PlaneTransform</c> &#x2192; <c>Plane Transform</c>,
    /// <c>DataLinePt</c> &#x2192; <c>Data Line Pt</c>,
    /// <c>HTMLParser</c> &#x2192; <c>HTML Parser</c>.
    /// </summary>
    public static string PrettifyIdentifier(string name)
    {
      if (string.IsNullOrEmpty(name))
        return name;

      var sb = new System.Text.StringBuilder(name.Length + 8);
      for (var i = 0; i < name.Length; i++)
      {
        var c = name[i];
        if (i > 0)
        {
          var prev = name[i - 1];
          // '\0' is not lower case, so an upper-case letter at the end never splits an acronym:
          // "IDs" stays one word, while "HTMLParser" breaks before the P.
          var next = i + 1 < name.Length ? name[i + 1] : '\0';

          // camelCase / digit run start, or the end of an acronym followed by
          // a capitalised word ("HTMLParser" -> "HTML Parser").
          var boundary =
            (char.IsUpper(c) && (char.IsLower(prev) || char.IsDigit(prev)))
            || (char.IsUpper(c) && char.IsUpper(prev) && char.IsLower(next))
            || (char.IsDigit(c) && !char.IsDigit(prev));

          if (boundary)
            sb.Append(' ');
        }
        sb.Append(c);
      }

      return sb.ToString();
    }
  }
}
