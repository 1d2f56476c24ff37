using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data.Rules
{
  /// <summary>
  /// Matches any number. Is written [?].
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleAnyNumber : IRule
  {
    /// <inheritdoc/>
    public bool Apply(int number)
    {
      return true;
    }

    /// <inheritdoc/>
    public string Notation => '?'.ToString();
  }

  /// <summary>
  /// Matches any number. Is written [*].
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleAnyNumbers : IRule
  {
    /// <inheritdoc/>
    public bool Apply(int number)
    {
      return true;
    }

    /// <inheritdoc/>
    public string Notation => '*'.ToString();
  }

  /// <summary>
  /// Matches a chain of numbers.
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleChain : IRule
  {
    private readonly IRule[] _rules;
    private readonly RuleOperator[] _operators;
    private readonly int _andCount;
    private readonly int _orCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleChain"/> class.
    /// </summary>
    /// <param name="rules">List of match patterns to match. May not be null or empty.</param>
    /// <param name="operators">List of operators correlated to the match patterns.
    /// The number of elements in this collection must be one less than the number of elements in
    /// <paramref name="rules"/></param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="rules"/> or <paramref name="operators"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">Thrown if <paramref name="rules"/> contains null
    /// elements or if <paramref name="rules"/> is empty.
    /// </exception>
    /// <exception cref="InvalidOperationException">Thrown if <paramref name="operators"/> contains
    /// too many or too few elements. Also thrown if one of the <paramref name="rules"/>
    /// is an instance of <see cref="RuleAnyNumber"/> or of <see cref="RuleAnyNumbers"/>.
    /// </exception>
    public RuleChain(IEnumerable<IRule> rules, IEnumerable<RuleOperator> operators)
    {
      if (rules == null) { throw new ArgumentNullException(nameof(rules)); }
      if (operators == null) { throw new ArgumentNullException(nameof(operators)); }

      _rules = rules.ToArray();
      _operators = operators.ToArray();

      if (_rules.Length == 0)
      { throw new ArgumentException("Rule list may not be empty."); }
      // One operator sits between each pair of neighbouring rules, so three rules need exactly two
      // operators.
      if (_rules.Length != _operators.Length + 1)
      {
        throw new InvalidOperationException("Operator count must be one less than rule count.");
      }

      foreach (var r in _rules)
      {
        if (r is null)
        {
          throw new ArgumentException("A chain pattern rule may not contain null elements");
        }
      }

      _andCount = 0;
      _orCount = 0;
      // Counting each operator kind lets Apply stop early when the chain holds only one kind.
      foreach (var o in _operators)
      {
        switch (o)
        {
          case RuleOperator.Conjunction:
            _andCount++;
            break;
          case RuleOperator.Disjunction:
            _orCount++;
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      // Wildcards are rejected because they match every number and would make "and" or "or"
      // pointless.
      foreach (var r in _rules)
      {
        switch (r)
        {
          case RuleAnyNumber _:
            throw new InvalidOperationException(
              "A chain pattern rule may not contain wildcard elements such as [?]");
          case RuleAnyNumbers _:
            throw new InvalidOperationException(
              "A chain pattern rule may not contain wildcard elements such as [*]");
        }
      }
    }

    /// <inheritdoc/>
    public bool Apply(int number)
    {
      var result = _rules[0].Apply(number);
      // Shortcut: with no "and" operators, a true first result stays true through every "or", so
      // later rules need not run.
      if (_andCount == 0 && result) { return true; }
      // Shortcut: with no "or" operators, a false first result stays false through every "and".
      if (_orCount == 0 && !result) { return false; }

      // Operators are applied strictly left to right with no precedence, so "A or B and C" is
      // evaluated as "(A or B) and C".
      for (var i = 1; i < _rules.Length; i++)
      {
        var b = _rules[i].Apply(number);

        switch (_operators[i - 1])
        {
          case RuleOperator.Conjunction:
            result = result && b;
            break;
          case RuleOperator.Disjunction:
            result = result || b;
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      return result;
    }

    /// <inheritdoc/>
    public string Notation
    {
      get
      {
        var sb = new StringBuilder();

        for (var i = 0; i < _rules.Length; i++)
        {
          if (i > 0)
          {
            switch (_operators[i - 1])
            {
              case RuleOperator.Conjunction:
                sb.Append(" and ");
                break;
              case RuleOperator.Disjunction:
                sb.Append(" or ");
                break;
            }
          }

          var notation = _rules[i].Notation;
          // Nested groups, ranges and sequences are bracketed so their commas and "to" stay
          // separate from the chain's own "and"/"or" words.
          switch (_rules[i])
          {
            case RuleGroup _:
            case RuleRange _:
            case RuleSequence _:
              notation = EncaseInParenthesis(notation);
              break;
            // Nested chains are always bracketed so their own operators keep their grouping when
            // the text is read back.
            case RuleChain _:
              notation = $"({notation})";
              break;
          }
          sb.Append(notation);
        }

        return sb.ToString();
      }
    }

    private static string EncaseInParenthesis(string notation)
    {
      // A negation already writes its own brackets, or none around a single number, so it is left
      // as is.
      if (notation.StartsWith("!")) { return notation; }
      if (notation.StartsWith("(")) { return notation; }

      return $"{'('}{notation}{')'}";
    }
  }

  /// <summary>
  /// Matches any number in a group of numbers.
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleGroup : IRule
  {
    private readonly int[] _group;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleGroup"/> class.
    /// </summary>
    /// <param name="numbers">List of numbers to test against. This collection must be non-null
    /// and contain at least one value.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="numbers"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">Thrown if <paramref name="numbers"/> contains no values.
    /// </exception>
    public RuleGroup(IEnumerable<int> numbers)
    {
      if (numbers == null) { throw new ArgumentNullException(nameof(numbers)); }

      _group = numbers.ToArray();
      if (_group.Length == 0)
      { throw new ArgumentException("A group must contain at least a single number."); }

      // Sorting is required both for the duplicate removal below and for the binary search in
      // Apply.
      Array.Sort(_group);

      // Remove duplicates
      var duplicatesCount = 0;
      // Walking backwards lets each duplicate be withdrawn without disturbing indices not yet
      // visited; the withdrawn slots collect at the end and are cut off by the resize below.
      for (var i = _group.Length - 1; i > 0; i--)
      {
        if (_group[i] == _group[i - 1])
        {
          duplicatesCount++;
          _group.Withdraw(i);
        }
      }
      if (duplicatesCount > 0) { Array.Resize(ref _group, _group.Length - duplicatesCount); }
    }

    /// <inheritdoc/>
    public bool Apply(int number)
    {
      // BinarySearch returns a non-negative index only when the value is present, and relies on
      // the sorted array.
      return Array.BinarySearch(_group, number) >= 0;
    }

    /// <inheritdoc/>
    public string Notation => string.Join(','.ToString(), (IEnumerable<int>)_group);
  }

  /// <summary>
  /// Matches any number *not* matched by an internal rule.
  /// This is written as '!&lt;rule&gt;', such as <code>![2-4]</code>
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleNegate : IRule
  {
    private readonly IRule _rule;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleNegate"/> class.
    /// </summary>
    /// <param name="rule">Rule that will be negated.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="rule"/> is null.</exception>
    public RuleNegate(IRule rule)
    {
      _rule = rule ?? throw new ArgumentNullException(nameof(rule));
    }

    /// <inheritdoc/>
    public bool Apply(int number)
    {
      return !_rule.Apply(number);
    }

    /// <inheritdoc/>
    public string Notation
    {
      get
      {
        var innerNotation = _rule.Notation;

        switch (_rule)
        {
          // Single numbers and wildcards are one token and need no brackets after "!"; anything
          // longer is bracketed.
          case RuleNumber _:
          case RuleAnyNumber _:
          case RuleAnyNumbers _:
            return $"{'!'}{innerNotation}";
          default:
            return $"{'!'}{'('}{innerNotation}{')'}";
        }
      }
    }
  }

  /// <summary>
  /// Matches exactly one number.
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleNumber : IRule
  {
    private readonly int _number;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleNumber"/> class.
    /// </summary>
    /// <param name="number">Number to match.</param>
    public RuleNumber(int number)
    {
      _number = number;
    }

    /// <inheritdoc/>
    public bool Apply(int number)
    {
      return number == _number;
    }

    /// <inheritdoc/>
    public string Notation => _number == int.MaxValue ? "infinity" : _number.ToString();
  }

  /// <summary>
  /// Matches any number in a range of numbers.
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleRange : IRule
  {
    private readonly int _min;
    private readonly int _max;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleRange"/> class.
    /// </summary>
    /// <param name="min">Min number in the range.</param>
    /// <param name="max">Max number in the range.</param>
    public RuleRange(int min, int max)
    {
      // Swapping here means the bounds may be given in either order; RuleRange(9, 3) matches 3
      // through 9.
      _min = Math.Min(min, max);
      _max = Math.Max(min, max);
    }

    /// <inheritdoc/>
    public bool Apply(int number)
    {
      return number >= _min && number <= _max;
    }

    /// <inheritdoc/>
    public string Notation
    {
      get
      {
        // int.MaxValue stands for infinity in the notation of these rules.
        if (_max == int.MaxValue)
        {
          // A range from zero to int.MaxValue is written as the any-number wildcard, although it
          // does not match negative numbers.
          if (_min == 0)
          {
            return $"{'?'}";
          }
          if (_min == int.MaxValue)
          {
            return "infinity to infinity";
          }
          // With an open upper end the range is written as a strict lower bound, so a minimum of 5
          // is shown as ">4".
          return $">{_min - 1}";
        }
        return $"{_min}{" to "}{_max}";
      }
    }
  }

  /// <summary>
  /// Matches any arbitrarily repeating pattern sequence.
  /// </summary>
  [DebuggerDisplay("{" + nameof(Notation) + "}")]
  public sealed class RuleSequence : IRule
  {
    private readonly int[] _sequence;
    private readonly int _sequence0;
    private readonly int _sequence1;
    private readonly int _limit;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleSequence"/> class.
    /// </summary>
    /// <param name="sequence">List of values that make up the sequence. The sequence must contain
    /// at least two items, they have to be non-negative and finite and they have to be ordered
    /// in a strict increasing order.</param>
    /// <param name="limit">Upper limit under which numbers are tested against the
    /// <paramref name="sequence"/>.</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="sequence"/> is null.
    /// </exception>
    /// <exception cref="InvalidOperationException">Thrown if <paramref name="sequence"/>
    /// contains invalid values.
    /// </exception>
    public RuleSequence(IEnumerable<int> sequence, int limit)
    {
      if (sequence == null) { throw new ArgumentNullException(nameof(sequence)); }

      _limit = limit;

      _sequence = sequence.ToArray();

      for (var i = 0; i < _sequence.Length; i++)
      {
        if (_sequence[i] < 0)
        {
          throw new InvalidOperationException("Sequence may not contain negative numbers");
        }
        if (_sequence[i] == int.MaxValue)
        {
          throw new InvalidOperationException("Sequence may not contain infinities");
        }
      }

      // Strict increase means the first element is the minimum and the last the maximum, which
      // Apply relies on.
      for (var i = 0; i < _sequence.Length - 1; i++)
      {
        if (_sequence[i] >= _sequence[i + 1])
        {
          throw new InvalidOperationException(
            "Sequence may only contain strictly increasing numbers");
        }
      }

      // This length check comes after the value checks, so an empty or single-item sequence that
      // also holds a bad value reports the value error instead.
      if (_sequence.Length < 2)
      {
        throw new InvalidOperationException("Sequence must contain at least two numbers");
      }

      // Cached first and last values bound the span that Apply wraps numbers into.
      _sequence0 = _sequence[0];
      _sequence1 = _sequence[_sequence.Length - 1];
    }

    /// <inheritdoc/>
    public bool Apply(int number)
    {
      // The limit is tested before any wrapping, so a number above it never matches even when its
      // wrapped value would.
      if (number > _limit) { return false; }
      if (number < _sequence0) { return false; }

      if (number > _sequence1)
      {
        // Numbers past the last sequence value are folded back into the first..last span and
        // tested again; the checks above guarantee the recursive call starts at or above the first
        // value.
        var n = Maths.Wrap(number, _sequence0, _sequence1);
        return Apply(n);
      }

      var result = false;
      for (var i = 0; i < _sequence.Length; i++)
      {
        if (_sequence[i] == number) { result = true; break; }
      }

      return result;
    }

    /// <inheritdoc/>
    public string Notation
    {
      get
      {
        var trailing = string.Format("{0}{1}", ',', '…');
        var limit = string.Empty;

        // An int.MaxValue limit means unbounded and is left out of the notation, giving e.g.
        // "2,4,…" instead of "2,4,…,20".
        if (_limit < int.MaxValue)
        {
          limit = string.Format("{0}{1}", ',', _limit);
        }

        return string.Join(','.ToString(), (IEnumerable<int>)_sequence) + trailing + limit;
      }
    }
  }
}
