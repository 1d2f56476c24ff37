namespace Grasshopper2.UI;

/// <summary>
/// Result of a search. 
/// </summary>
public readonly struct SearchValence
{
    public SearchValence(int initials, int name, int info, int rank)
    {
        InitialsValence = initials;
        NameValence = name;
        InfoValence = info;
        RankValence = rank;
    }

    /// <summary>
    /// Gets the rank of the indexed item, regardless of search.
    /// </summary>
    public int RankValence { get; }

    public int NameValence { get; }
    public int InfoValence { get; }
    public int InitialsValence { get; }


    /// <summary>
    /// Calculates the highest of the name, info and initial valences, then adds the rank valence.
    /// </summary>
    public int Valence => Maths.Max(NameValence, InfoValence - 5, InitialsValence) + RankValence;
}
