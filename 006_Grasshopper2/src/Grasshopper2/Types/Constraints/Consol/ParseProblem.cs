namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>A defect in notation text, met at a specific line.</summary>
internal readonly struct ParseProblem
{
    /// <summary>Creates a problem at the given line, of the given kind and (usually) token.</summary>
    public ParseProblem(int line, ParseProblemKind kind, string? token = null)
    {
        // The line is kept as given; nothing here checks that it is positive or within the text.
        Line = line;
        Kind = kind;
        // A null token makes ToString leave out the quoted part.
        Token = token;
    }

    /// <summary>The line at which the problem was met.</summary>
    public int Line { get; }

    /// <summary>What is wrong.</summary>
    public ParseProblemKind Kind { get; }

    /// <summary>The token concerned, if any.</summary>
    public string? Token { get; }

    /// <inheritdoc/>
    public override string ToString() => Token is null
        ? $"{Line}: {Kind}"
        : $"{Line}: {Kind} '{Token}'";
}
