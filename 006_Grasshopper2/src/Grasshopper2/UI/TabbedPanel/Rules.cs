using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.TabbedPanel
{
  /// <summary>
  /// Represents an ordered collection of <see cref="Rule"/>s.
  /// </summary>
  public sealed class Rules : IEquatable<Rules>
  {
    #region Constructors

    private readonly Rule[] _rules;
    private Rules(Rule[] rules)
    {
      _rules = rules;

      // Counted once here because the array is never changed after construction; Add always builds
      // a new instance.
      foreach (var rule in rules)
        if (rule.Kind != RuleKind.Note)
          EffectiveCount++;
    }
    /// <summary>
    /// Gets an empty collection of rules.
    /// </summary>
    public static Rules Empty => new Rules(new Rule[0]);

    /// <summary>
    /// Parses multi-line rules text.
    /// </summary>
    public static Rules FromString(String text, out String[] errors)
    {
      errors = new String[0];

      // Empty input gives no rules and no errors, not a single blank note.
      if (String.IsNullOrWhiteSpace(text))
        return new Rules(new Rule[0]);

      var lines = new List<String>();
      var rules = new List<Rule>();

      var items = text.SplitLines();
      foreach (var item in items)
      {
        var rule = Rule.TryParse(item, out String err);
        // Only a failed parse with a message is reported; that line is then dropped from the
        // result, so errors never appear as rules.
        if (rule == null && !String.IsNullOrWhiteSpace(err))
        {
          lines.Add("Error parsing [" + item + "]: " + err);
          continue;
        }

        // Successful lines, including notes, keep their input order, so printing reproduces the
        // text order.
        rules.Add(rule);
      }

      errors = lines.ToArray();
      return new Rules(rules.ToArray());
    }

    #endregion

    /// <summary>
    /// Gets the number of rules, including <see cref="RuleKind.Note"/> rules.
    /// </summary>
    public int Count => _rules.Length;
    /// <summary>
    /// Gets the number of rules, excluding <see cref="RuleKind.Note"/> rules.
    /// </summary>
    public int EffectiveCount { get; }
    /// <summary>
    /// Gets the number of 'Cite' rules.
    /// </summary>
    public int CiteCount
    {
      get
      {
        int count = 0;
        for (int i = 0; i < _rules.Length; i++)
        {
          if (_rules[i].Kind == RuleKind.Cite)
            count++;
        }

        return count;
      }
    }

    /// <summary>
    /// Creates a new sequence of rules from the existing rule set and some extras.
    /// </summary>
    public Rules Add(params Rule[] rules)
    {
      // Null or empty input returns this same instance, which is valid because rule sets are
      // immutable.
      if (rules.IsNullOrEmpty())
        return this;

      // Walks backwards so removing a null does not shift entries still to be visited.
      for (int i = rules.Length - 1; i >= 0; i--)
      {
        if (rules[i] == null)
          rules = rules.RemoveAt(i);
      }

      // Appends after the existing rules, so new rules come last in the ordered set.
      return new Rules(_rules.Insert(_rules.Length, rules));
    }

    /// <summary>
    /// Gets an enumeration of all available rules, including <see cref="RuleKind.Note"/> rules.
    /// </summary>
    public IEnumerable<Rule> All
    {
      get
      {
        for (int i = 0; i < _rules.Length; i++)
          yield return _rules[i];
      }
    }
    /// <summary>
    /// Gets an enumeration of all available rules, excluding <see cref="RuleKind.Note"/> rules.
    /// </summary>
    public IEnumerable<Rule> Effective
    {
      get
      {
        for (int i = 0; i < _rules.Length; i++)
        {
          if (_rules[i].Kind == RuleKind.Note)
            continue;

          yield return _rules[i];
        }
      }
    }

    /// <summary>
    /// Returns a multi-line textual version of all the rules. Every rule will be on its own line.
    /// </summary>
    public override string ToString()
    {
      var builder = new StringBuilder();

      for (int i = 0; i < _rules.Length; i++)
      {
        // Puts newlines only between rules, so the output has no trailing newline and an empty set
        // prints as an empty string.
        if (builder.Length > 0)
          builder.AppendLine();
        builder.Append(_rules[i].ToString());
      }

      return builder.ToString();
    }

    /// <summary>
    /// Determines if this rule set is equal to another rule set.
    /// </summary>
    public bool Equals(Rules other)
    {
      if (other is null) return false;

      // Order matters: the same rules in a different sequence are not equal, and notes count too.
      if (Count != other.Count)
        return false;
      for (int i = 0; i < Count; i++)
        if (!_rules[i].Equals(other._rules[i]))
          return false;
      
      return true;
    }
  }
}
