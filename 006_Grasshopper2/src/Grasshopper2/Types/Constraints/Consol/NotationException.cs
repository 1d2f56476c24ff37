namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>
/// Signals a defect in notation text that the caller has chosen to treat as an error.
/// </summary>
internal sealed class NotationException : System.FormatException
{
    /// <summary>Creates the error for the given problem.</summary>
    public NotationException(ParseProblemKind kind, string? token = null)
        : base(token is null ? kind.ToString() : $"{kind} '{token}'")
    {
        // Kind and Token are kept apart from the message so callers can match on the kind without
        // parsing text.
        Kind = kind;
        Token = token;
    }

    /// <summary>What is wrong.</summary>
    public ParseProblemKind Kind { get; }

    /// <summary>The token concerned, if any.</summary>
    public string? Token { get; }
}
