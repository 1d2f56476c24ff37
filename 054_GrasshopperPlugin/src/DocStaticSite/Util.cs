/*
 * Text helpers for the site generator: lowercase dash-separated URL slugs, slugs kept unique
 * within a caller-owned set, and PascalCase identifiers spaced out for display.
 */
using System.Collections.Generic;
using System.Text;

namespace DocStaticSite;

static class Util
{
    /// <summary>
    /// URL-safe identifier derived from arbitrary text.
    /// </summary>
    public static string Slugify(string text)
    {
        StringBuilder sb = new(text.Length);
        bool lastDash = false;
        string slug;
        // A run of non-alphanumerics collapses to one dash, and a leading run is dropped while sb
        // is empty, so "  Data Tree!! " gives "data-tree". Empty or all-symbol input falls back to
        // "item".
        foreach (char c in text.Trim().ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
                lastDash = false;
            }
            else if (!lastDash && sb.Length > 0)
            {
                sb.Append('-');
                lastDash = true;
            }
        }
        slug = sb.ToString().Trim('-');
        return slug.Length == 0 ? "item" : slug;
    }

    /// <summary>
    /// Ensures uniqueness within the supplied set, registering the result.
    /// </summary>
    public static string UniqueSlug(string text, HashSet<string> used)
    {
        string baseSlug = Slugify(text);
        string slug = baseSlug;
        int n = 2;
        // HashSet.Add returns false for a duplicate, so "Mesh" seen twice gives "mesh" and then
        // "mesh-2". The returned slug is already registered in used.
        while (!used.Add(slug))
            slug = $"{baseSlug}-{n++}";
        return slug;
    }

    /// <summary>
    /// Inserts spaces into a .NET identifier: "DataTree" -> "Data Tree",
    /// "MeshFace" -> "Mesh Face".
    /// </summary>
    public static string PrettifyIdentifier(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        StringBuilder sb = new(name.Length + 8);
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (i > 0)
            {
                char prev = name[i - 1];
                char next = i + 1 < name.Length ? name[i + 1] : '\0';
                // For "XMLParser2D", P (after L, before a) gives "XML Parser", 2 after r gives
                // "Parser 2", and D after a digit gives "2 D".
                bool boundary =
                    (char.IsUpper(c) && (char.IsLower(prev) || char.IsDigit(prev))) ||  // aB
                    (char.IsUpper(c) && char.IsUpper(prev) && char.IsLower(next)) ||     // ABc -> A Bc
                    (char.IsDigit(c) && !char.IsDigit(prev));                            // abc12
                if (boundary) sb.Append(' ');
            }
            sb.Append(c);
        }
        return sb.ToString();
    }
}
