using System.Collections.Generic;
using System.Text;

namespace Grasshopper2.UI;

/// <summary>
/// Provides composition functions for sentences built from a series of clauses and adjectives.
/// 
/// The caller is responsible for adding brackets and commas for adjectives. All whitespace is automatically handled.
/// 
/// Example:
/// 
/// A `Clause`, followed by `Adjective`, and `Another Adjective`, eventually `AndAdjective`, which means that `Foo`, `Bar, Baz` _and_ `Pim, Pam, Pum` are all valid adjectives. 
/// </summary>
public sealed class Sentence
{
    private enum Role
    {
        Clause,
        AdjectiveComma,
        AdjectiveAnd,
        AdjectiveOr,
    }

    private readonly struct Fragment(string text, Role role)
    {
        public readonly string Text = text;
        public readonly Role Role = role;
    }


    private static bool IsAdjective(Role role) => role != Role.Clause;

    public Sentence()
        : this(", ", ".")
    { }

    private readonly List<Fragment> _fragments = [];

    public Sentence(string separator, string terminator = ".")
    {
        Separator = separator;
        Terminator = terminator;

        Capitalise = true;
    }


    /// <summary>
    /// A null sentence becomes an empty string instead of throwing.
    /// </summary>
    public static implicit operator string(Sentence formatter)
    {
        if (formatter is null)
            return string.Empty;

        return formatter.ToString();
    }


    public string Separator
    {
        get;
        set;
    }

    public string Terminator
    {
        get;
        set;
    }

    /// <summary>
    /// Causes the first letter of each sub-string to be upper case. By default this is a good thing, but for code 
    /// this must be disabled so all element names must be strictly lower case; use ToCamelCase()
    /// </summary>
    public bool Capitalise
    {
        get;
        set;
    }


    /// <summary>
    /// Gets the number of fragments.
    /// </summary>
    public int Count => _fragments.Count;

    /// <summary>
    /// Append a clause to the sentence.
    /// </summary>
    public void Clause(string clause)
    {
        Add(clause, Role.Clause);
    }

    /// <summary>
    /// Add an adjective plural that is built from the previous adjective's 
    /// plural string separated by a comma and the specified adjective.
    /// </summary>
    public void Adjective(string adjective)
    {
        Add(adjective, Role.AdjectiveComma);
    }

    /// <summary>
    /// Add an adjective plural that is built from the previous 
    /// plural string separated by the word 'and' followed by the specified adjective.
    /// </summary>
    public void AndAdjective(string adjective)
    {
        Add(adjective, Role.AdjectiveAnd);
    }

    /// <summary>
    /// Add an adjective plural that is built from the previous 
    /// plural string separated by the word 'or' followed by the specified adjective.
    /// </summary>
    public void OrAdjective(string adjective)
    {
        Add(adjective, Role.AdjectiveOr);
    }

    private void Add(string text, Role role)
    {
        // Null or empty text is skipped, so it adds no stray separator.
        if (string.IsNullOrEmpty(text))
            return;

        _fragments.Add(new Fragment(text, role));
    }

    /// <summary>
    /// Concatenates all the parts and produces the complete message.
    /// </summary>
    public override string ToString()
    {
        if (_fragments.Count is 0)
            return string.Empty;

        StringBuilder result = new();
        ChainFragments(result);
        if (Capitalise)
            CapitaliseString(result);

        return result.ToString();
    }

    /// <summary>
    /// Each junction depends on the roles of both neighbours. With the clause "a" and the
    /// adjectives "b", and-"c", the result is "a b and c.".
    /// </summary>
    private void ChainFragments(StringBuilder sb)
    {
        sb.Append(_fragments[0].Text);
        for (int i = 1; i < _fragments.Count; i++)
        {
            sb.Append(Junction(_fragments[i - 1].Role, _fragments[i].Role));
            sb.Append(_fragments[i].Text);
        }

        // A null terminator ends the text with nothing; an empty one has the same effect.
        if (Terminator != null)
            sb.Append(Terminator);
    }

    /// <summary>
    /// Returns the default separator if the current fragment consistutes a new clause, or the adjective separation
    /// depending on the type of adjective.
    /// 
    /// Note that only clauses can be preceded with default separators; any other combination is space-separated.
    /// </summary>
    private string Junction(Role previous, Role current) =>
        current switch
        {
            Role.Clause when IsAdjective(previous) => " ",
            Role.AdjectiveComma => Separator,

            Role.AdjectiveAnd => Conjunction,
            Role.AdjectiveOr => Disjunction,
            _ => Separator,
        };

    private const string Conjunction = " and ";
    private const string Disjunction = " or ";

    /// <summary>
    /// Capitalises the first non-space character of the text and of each part after a '.', '!' or
    /// '?' that is followed by whitespace.
    /// </summary>
    private static void CapitaliseString(StringBuilder sb)
    {
        bool start = true;
        for (int i = 0; i < sb.Length; i++)
        {
            if (!char.IsWhiteSpace(sb[i]))
            {
                if (NecessitatesCapitalisation(sb, i))
                    start = true;
                else if (start)
                {
                    sb[i] = char.ToUpperInvariant(sb[i]);
                    start = false;
                }
            }
        }
    }

    private static bool NecessitatesCapitalisation(StringBuilder sb, int index)
    {
        // Punctuation at the very end cannot begin a new sentence, and the index+1 read stays
        // inside the text.
        if (index >= sb.Length - 1)
            return false;

        char ch = sb[index];

        if (ch is '.' or '!' or '?')
            if (char.IsWhiteSpace(sb[index + 1]))
                return true;

        return false;
    }
}
