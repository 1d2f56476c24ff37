using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace Grasshopper2.Framework;

/// <summary>
/// Scores one candidate item against a search query; higher Valence sorts earlier.
/// </summary>
public sealed class SearchResult<T>
{
    public static SearchResult<T> Compute(string[] query, T content, string name, string? info = null,
                                          Rank rank = Rank.Normal)
    {
        // Initials only count for a single-word query whose length equals the name's word count,
        // else int.MinValue.
        int iv = InitialsPenalty(query, name);
        int nv = Prose.MatchPenalty(query, name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
        int vv = Prose.MatchPenalty(query, info, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
        //better nameValence for exact matches AT START:
        if (name.StartsWith(query[0], StringComparison.OrdinalIgnoreCase))
        {
            // Bonus shrinks with name length: query "cur" on name "Curve" gives (int)(10 * 3/5) =
            // 6.
            int itemValence = (int)(10.0 * ((double)query[0].Length / name.Length));
            nv += itemValence;         //between 100% of max at query length 1 and 0% at length infinity
        }

        // Exact full-name match (words joined by single spaces, case-insensitive) outweighs any
        // prefix bonus.
        if (string.Equals(name, string.Join(" ", query), StringComparison.InvariantCultureIgnoreCase))
            nv += 100;
        int rv = 0;
        switch (rank)
        {
          case Rank.Obscure:
            rv = -1;
            break;
          case Rank.Important:
            rv = 1;
            break;
          case Rank.Vital:
            rv = 2;
            break;
          default:
            break;
        }

        return new SearchResult<T>(content, iv, nv, vv, rv);
    }
    static int InitialsPenalty(string[] query, string name)
    {
        // int.MinValue keeps this term from ever winning the Max in Valence.
        if (query.Length != 1) return int.MinValue;
        name = name.Trim();
        int wordCount = name.Count(' ') + 1;
        string q = query[0].Trim();
        if (q.Length != wordCount)
            return int.MinValue;
        int qIndex = 0;
        bool needCap = true;
        // The last character is never checked, so a final one-letter word is counted but not
        // matched.
        for (int i = 0; i < name.Length - 1; i++)
        {
            if (needCap)
            {
                if (char.ToUpperInvariant(q[qIndex]) != char.ToUpperInvariant(name[i]))
                    return int.MinValue;
                qIndex++;
                needCap = false;
            }
            else
                needCap = name[i] == ' ';
        }

        // Example: "CL" against "Circle Length" scores 10.
        return wordCount * 5;
    }

    /// <param name = "initials">The valence of the match between the query and the initials of name.</param>
    /// <param name = "name">The conventional measure of edit distance between query and "name".</param>
    /// <param name = "rank">Rank to bias the order, such as Obscure, Normal, Important, and Vital.</param>
    public SearchResult(T content, int initials, int name, int info, int rank)
    {
        Contents = content;
        InitialsValence = initials;
        NameValence = name;
        InfoValence = info;
        RankValence = rank;
    }

    public int RankValence { get; }
    public int NameValence { get; }

    public int InfoValence { get; }

    public int InitialsValence { get; }
    /// <summary>
    /// Info matches are handicapped by 5 so name or initials hits win ties; rank then shifts the
    /// winner by -1 to +2.
    /// </summary>
    public int Valence => Maths.Max(NameValence, InfoValence - 5, InitialsValence) + RankValence;

    public T Contents { get; }
}
