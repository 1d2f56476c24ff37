using System.Text.RegularExpressions;

namespace DocStaticSite;

/// <summary>One API component: the name pair + display facets.</summary>
internal sealed class ApiEntry
{
    public string Name;      //short type name
    public string FullName;  //namespace-qualified
    public string Summary;   //YAML summary
    public string NomenName;    //nomenclat's authored display name (wins over PrettifyIdentifier)
    public string NomenChapter; //nomenclat chapter nomen

    /// <summary>Authored display name when nomenclat supplies one;
    /// the prettified C# type name otherwise.</summary>
    public string DisplayName => string.IsNullOrWhiteSpace(NomenName) ? Util.PrettifyIdentifier(Name) : NomenName;

    /// <summary>Nomenclat's chapter nomen; else the prettified first namespace segment,
    /// without a trailing "Components".</summary>
    public string Chapter
    {
        get
        {
            // An authored chapter overrides any namespace-derived one.
            if (!string.IsNullOrWhiteSpace(NomenChapter)) return NomenChapter;
            if (string.IsNullOrEmpty(FullName)) return "Other";
            string ns = FullName.Split('.')[0];
            // The length guard stops a namespace literally named "Components" from becoming empty;
            // "MathComponents" becomes "Math".
            if (ns.EndsWith("Components", StringComparison.Ordinal) && ns.Length > "Components".Length)
                ns = ns.Substring(0, ns.Length - "Components".Length);
            return Util.PrettifyIdentifier(ns);
        }
    }
}

/// <summary>
/// Map from component id (the IoId attribute) to its API entry, read line-wise from the
/// per-class YAML files directly under apiDir. Each "- uid:" row starts a new item.
/// </summary>
internal static class ApiIndex
{
    private static readonly Regex IoId = new Regex(
        "IoId\\(\"([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\"\\)",
        RegexOptions.Compiled);

    public static Dictionary<Guid, ApiEntry> Build(string apiDir)
    {
        var map = new Dictionary<Guid, ApiEntry>();
        // Only top-level files are read; an unreadable file is skipped rather than aborting the
        // whole index.
        foreach (string f in Directory.EnumerateFiles(apiDir, "*.yml", SearchOption.TopDirectoryOnly))
        {
            string[] lines;
            try { lines = File.ReadAllLines(f); }
            catch { continue; }

            string name = null, fullName = null, summary = null;
            Guid pending = Guid.Empty;

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // A new "- uid:" row closes the previous item, so fields and an id gathered before
                // it belong to that item and never leak into the next.
                if (line.StartsWith("- uid:", StringComparison.Ordinal)) { Commit(map, ref name, ref fullName, ref pending, ref summary); continue; }
                // Within an item only the first occurrence of each field is kept, which guards
                // against nested rows using the same two-space key.
                if (name == null && line.StartsWith("  name:", StringComparison.Ordinal))
                    name = line.Substring("  name:".Length).Trim();
                else if (fullName == null && line.StartsWith("  fullName:", StringComparison.Ordinal))
                    fullName = line.Substring("  fullName:".Length).Trim();
                else if (summary == null && line.StartsWith("  summary:", StringComparison.Ordinal))
                    summary = ReadScalar(lines, ref i, "  summary:".Length);

                // The id is looked for on every line, including the key lines above, because the
                // attribute can show up inside any field.
                Match m = IoId.Match(line);
                if (m.Success && pending == Guid.Empty)
                    Guid.TryParse(m.Groups[1].Value, out pending); //first id entity wins; later class-attribute rows ignored
            }
            // The last item in a file has no following "- uid:" row, so it is committed here.
            Commit(map, ref name, ref fullName, ref pending, ref summary);
        }
        return map;
    }

    /// <summary>A plain one-liner, or the 4-space-indented lines of a block scalar
    /// (<c>&gt;-</c> / <c>|-</c>) joined with spaces; null when empty.</summary>
    private static string ReadScalar(string[] lines, ref int i, int keyLen)
    {
        string inline = lines[i].Substring(keyLen).Trim();
        if (inline.Length > 0 && inline != ">-" && inline != "|-" && inline != ">" && inline != "|")
            return inline; //plain one-liner
        var sb = new System.Text.StringBuilder();
        // i advances only past consumed indented lines, so the outer loop resumes at the dedented
        // line.
        for (int j = i + 1; j < lines.Length; j++)
        {
            string l = lines[j];
            // Blank lines inside the block become a single space, yet the loop continues without
            // advancing i.
            if (l.Length == 0) { sb.Append(' '); continue; } //blank = block scalar line break (folded)
            if (!l.StartsWith("    ", StringComparison.Ordinal)) break; //dedent = next field
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(l.Trim());
            i = j;
        }
        return sb.Length == 0 ? null : sb.ToString();
    }

    private static void Commit(Dictionary<Guid, ApiEntry> map, ref string name, ref string fullName, ref Guid pending, ref string summary)
    {
        // An item gets into the map only with both an id and a name, and an id seen earlier keeps
        // its entry; all state is reset either way.
        if (pending != Guid.Empty && name != null && !map.ContainsKey(pending))
            map[pending] = new ApiEntry { Name = name, FullName = fullName, Summary = summary };
        name = null; fullName = null; pending = Guid.Empty; summary = null;
    }
}
