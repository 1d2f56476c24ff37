using System;
using System.Collections.Generic;
using System.Text;

namespace Grasshopper.UI
{
  /// <summary>
  /// Joins clauses into one sentence. It can use a different separator before the last clause and a
  /// different terminator when there is more than one clause, and it can capitalise each sentence
  /// start.
  /// </summary>
  public sealed class SentenceFormatter
  {
    private readonly List<string> _clauses = new List<string>();

    public SentenceFormatter()
      : this(", ", ".")
    {
    }
    public SentenceFormatter(string separator, string terminator)
    {
      Separator = separator;
      Terminator = terminator;
      Capitalise = true;
    }

    public static implicit operator string(SentenceFormatter formatter)
    {
      if (formatter == null)
      {
        return String.Empty;
      }

      return formatter.ToString();
    }

    public string Separator { get; set; }
    /// <summary>
    /// When null, FinalSeparator falls back to Separator.
    /// </summary>
    public string FinalSeparator { get; set; }
    public string Terminator { get; set; }
    /// <summary>
    /// When null, PluralTerminator falls back to Terminator. It is used whenever there are two or
    /// more clauses.
    /// </summary>
    public string PluralTerminator { get; set; }
    public bool Capitalise { get; set; }

    public int Count => _clauses.Count;

    public void AddClause(string clause)
    {
      if (String.IsNullOrEmpty(clause))
      {
        // Do not add empty clauses.
        return;
      }

      _clauses.Add(clause);
    }
    public void AppendToLastClause(string clause)
    {
      if (String.IsNullOrEmpty(clause))
      {
        // Do not add empty clauses.
        return;
      }

      // With no clause yet, the text becomes the first clause instead of being dropped.
      if (_clauses.Count == 0)
      {
        _clauses.Add(clause);
        return;
      }

      _clauses[_clauses.Count - 1] += clause;
    }

    public void Clear()
    {
      _clauses.Clear();
    }

    public override string ToString()
    {
      if (_clauses.Count == 0)
      {
        // If we have no clause available, we cannot create a sentence.
        return String.Empty;
      }

      var sb = new StringBuilder();

      // First of all, chain up all elements.
      ChainClauses(sb);

      // Second of all, capitalise the first letters in string, if need be.
      if (Capitalise)
      {
        CapitaliseString(sb);
      }

      return sb.ToString();
    }
    
    private void ChainClauses(StringBuilder sb)
    {
      // Obtain all the possible separators.
      var separator = Separator;
      var finalSeparator = FinalSeparator;
      var terminator = Terminator;
      var pluralTerminator = PluralTerminator;

      // Default the potential nulls.
      if (separator == null)
      {
        separator = string.Empty;
      }

      if (finalSeparator == null)
      {
        finalSeparator = separator;
      }

      if (terminator == null)
      {
        terminator = String.Empty;
      }

      if (pluralTerminator == null)
      {
        pluralTerminator = terminator;
      }

      // Cache key values.
      var lastDex = _clauses.Count - 1;

      // Loop through all the clauses.
      for (int i = 0, count = _clauses.Count; i < count; i++)
      {
        // Append current clause to the string.
        sb.Append(_clauses[i]);

        // Append the appropriate separator or terminator according to whether
        // the current clause is the last one in the sequence.

        if (i < lastDex - 1)
        {
          sb.Append(separator);
        }

        else if (i == lastDex - 1)
        {
          sb.Append(finalSeparator);
        }

        else if (i == lastDex)
        {
          if (count == 1)
          {
            sb.Append(terminator);
          }
          else
          {
            sb.Append(pluralTerminator);
          }
        }
      }
    }
    /// <summary>
    /// Upper-cases the first non-whitespace character of the text, and the first one after any '.',
    /// '!' or '?' that is followed by whitespace. A character that ends a sentence is never itself
    /// capitalised.
    /// </summary>
    private static void CapitaliseString(StringBuilder sb)
    {
      var capitaliseNext = true;

      for (int i = 0; i < sb.Length; i++)
      {
        if (Char.IsWhiteSpace(sb[i]))
        {
          // This character is whitespace and does not need capitalisation.
          continue;
        }

        if (NecessitatesCapitalisation(sb, i))
        {
          // The next non-whitespace character should be capitalised.
          capitaliseNext = true;
        }

        else if (capitaliseNext)
        {
          sb[i] = Char.ToUpperInvariant(sb[i]);
          capitaliseNext = false;
        }
      }
    }
    private static bool NecessitatesCapitalisation(StringBuilder sb, int index)
    {
      // The last character has no character after it, so it never starts a new sentence.
      if (index >= sb.Length - 1)
      {
        // We cannot check the next character.
        return false;
      }

      var c = sb[index];

      if (c == '.' || c == '!' || c == '?')
      {
        if (Char.IsWhiteSpace(sb[index + 1]))
        {
          // The next character is capitalised.
          return true;
        }
      }

      return false;
    }
  }
}
