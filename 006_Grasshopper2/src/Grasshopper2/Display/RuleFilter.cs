/*
 * Builds filters from tokenised rule text and tests them against MetaData. Parse strips whitespace
 * and comments, unwraps brackets that hold a single unit and checks for a wildcard. It then folds
 * comparisons into MetaFilters, turns leftover identifiers into name-exists filters and reduces
 * bracket groups and operator chains into BooleanFilters. All these steps edit one shared List of
 * Unit in place, so their order matters. If that structured path fails, the original fragments are
 * rebuilt as a C#-style expression and wrapped in an ExpressionFilter, which binds meta names to
 * variables when it runs.
 */
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using Grasshopper2.Data.Meta;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;

using MetaOperator = Grasshopper2.Data.Meta.Operator;

namespace Grasshopper2.Display
{
  public abstract class RuleFilter : IEquatable<RuleFilter>
  {
    public abstract bool Applies(MetaData meta);
    public abstract string MostRelevantMetaName { get; }

    public abstract bool Equals(RuleFilter other);

    [IoId("00000000-ac8d-49cc-9462-a09a887d8692")]
    internal sealed class AnyFilter : RuleFilter
    {
      /// <summary>
      /// Matches every item, and its null MostRelevantMetaName makes BooleanFilter fall back to the
      /// other operand.
      /// </summary>
      public override bool Equals(RuleFilter other) => other is AnyFilter;
      public override bool Applies(MetaData meta) => true;
      public override string MostRelevantMetaName { get => null; }
      public override string ToString() => "*";
    }

    [IoId("00000000-d614-4c28-b3da-75b8eb9a33e5")]
    internal sealed class MetaFilter : RuleFilter
    {
      /// <summary>
      /// An empty value turns the filter into a presence test in Applies: Equals means the name
      /// exists, and NotEquals means it is absent.
      /// </summary>
      public static MetaFilter NameExists(string name) => new MetaFilter(name, MetaOperator.Equals, string.Empty);
      public static MetaFilter NameDoesntExists(string name) => new MetaFilter(name, MetaOperator.NotEquals, string.Empty);
      public static MetaFilter NameCompares(string name, MetaOperator op, string value) => new MetaFilter(name, op, value);

      private MetaFilter(string name, MetaOperator op, string value)
      {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        Value = value ?? throw new ArgumentNullException(nameof(value));
        Operator = op;

        // A single-quoted value such as 'abc' is re-wrapped in double quotes so Parse reads it as
        // text. An empty value becomes MetaValue.Null, and unparsable text falls back to
        // MetaValue.Null too.
        if (string.IsNullOrEmpty(Value))
          ValueInstance = MetaValue.Null;
        else if (value.StartsWith("'") && value.EndsWith("'"))
          ValueInstance = MetaValue.Parse($"\"{Value.UnquoteSingle()}\"", MetaValue.Null);
        else
          ValueInstance = MetaValue.Parse(Value, MetaValue.Null);
      }

      public string Name { get; }
      public string Value { get; }
      public MetaValue ValueInstance { get; }
      public MetaOperator Operator { get; }

      public override string ToString()
      {
        // Presence and absence filters print only the name, because their Value is empty.
        if (Operator == MetaOperator.None)
          return Name;
        if (string.IsNullOrEmpty(Value))
          return Name;

        string op;
        switch (Operator)
        {
          case MetaOperator.Equals: op = "="; break;
          case MetaOperator.NotEquals: op = "!="; break;
          case MetaOperator.SmallerThan: op = "<"; break;
          case MetaOperator.SmallerThanOrEqual: op = "<="; break;
          case MetaOperator.LargerThan: op = ">"; break;
          case MetaOperator.LargerThanOrEqual: op = ">="; break;
          default: op = "??"; break;
        }

        return Name + " " + op + " " + Value;
      }

      public override bool Equals(RuleFilter other)
      {
        if (other is MetaFilter o)
        {
          // Equality compares the raw Value text rather than ValueInstance, so "5" and "5.0" count
          // as different filters.
          if (Operator != o.Operator)
            return false;
          if (!string.Equals(Name, o.Name, StringComparison.Ordinal))
            return false;
          if (!string.Equals(Value, o.Value, StringComparison.Ordinal))
            return false;

          return true;
        }

        return false;
      }

      public override bool Applies(MetaData meta)
      {
        // With no metadata this returns false for every operator, including an absence test.
        if (meta.IsNullOrEmpty())
          return false;

        meta.GetNamesAndValues(out MetaName[] names, out MetaValue[] values);

        if (string.IsNullOrEmpty(Value))
        {
          // The first stored name matching the unquoted filter name decides the result. A match
          // yields true only for Equals, so an absence filter fails.
          foreach (var n in names)
          {
            if (n.Match(Name.UnquoteSingle()))
              return Operator == MetaOperator.Equals;
          }

          // When no name matched, every operator other than Equals reports success.
          return Operator != MetaOperator.Equals;
        }
        else if (ValueInstance.Type == MetaType.Text && !Value.StartsWith("\""))
        {
          meta.TryGetMatch(Value.UnquoteSingle(), out var ov);
          return meta.PerformCompare(Name.UnquoteSingle(), Operator, ov) == MetaDataComparison.True;
        }
        else
          return meta.PerformCompare(Name, Operator, ValueInstance) == MetaDataComparison.True;
      }

      public override string MostRelevantMetaName => Name;
    }

    [IoId("00000000-5bbc-46ec-afb9-8d947db22446")]
    internal sealed class ExpressionFilter : RuleFilter
    {
      // for use in C# - because we cannot say an expression like 2 + $Hash_1234
      // as we are forced to surround meta names with '
      internal static string CSharpifyMetaName(string metaName)
      {
        // The same function is applied to the names in EvaluateExpression, so both sides give one
        // string within a process. For example, a name whose string hash is -42 becomes "hash_42".
        return "hash_" + Math.Abs(metaName.GetHashCode());
      }

      // for use in C# - replaces all 'meta' names with valid/safe variable names
      internal static Expression ExpressionWithMetaNames(string notation)
      {
        var sb = new StringBuilder();
        // The mask hides comments and string literals, so apostrophes inside them are not taken as
        // meta-name delimiters.
        var mask = Prose.MaskString
        (
          notation,
          Prose.MaskPattern.CsLineComment,
          Prose.MaskPattern.CsBlockComment,
          Prose.MaskPattern.CsStringLiteral,
          Prose.MaskPattern.CsInterpolation,
          Prose.MaskPattern.CsVerbatimLiteral
        );

        int last = 0;
        while (true)
        {
          int g = notation.FindNext('\'', mask, last);
          if (g < 0)
            break;

          int e = notation.FindNext('\'', mask, g + 1);
          if (e < 0)
            break;

          // A span of one character, such as 'a', is a C# char literal and is left unchanged.
          if (e == g + 2)
          {
            last = e + 1;
            continue;
          }

          // A span like '\n' is an escaped char literal and is also left unchanged.
          if (e == g + 3 && notation[g + 1] == '\\')
          {
            last = e + 1; // '\\'
            continue;
          }

          // Text up to the opening quote is copied, and the quoted span is replaced by its hashed
          // name. For example, "'my size' > 2" becomes "hash_N > 2". The span must equal a
          // MetaName's ToString for EvaluateExpression to bind it later.
          sb.Append(notation.Substring(last, g - last));
          string safe = notation.Substring(g, e, false);
          sb.Append(CSharpifyMetaName(safe));
          last = e + 1;
        }

        // Copies the tail after the last pair, including any lone unmatched quote.
        sb.Append(notation.Substring(last));

        string corrected = sb.ToString();
        return Expressions.Expression.TryCreate(corrected);
      }

      // x is not null if the filter is using a qualified metaname, implying we should pay attention to it
      // because all unqualified syntax is assumed to be already s/x/metaname - any non-metaname is an error
      internal static bool EvaluateExpression(Expression expression, MetaData metadata, string x, out object result)
      {
        result = null;
        if (expression == null)
          return false;

        // An expression without free variables is a constant, so it is evaluated directly and an
        // exception counts as failure.
        if (!expression.HasUndeclareds())
        {
          try { result = expression.Evaluate(); return true; }
          catch { return false; }
        }

        // we have some unknown, the only unknowns allowed are metanames

        if (metadata.IsNullOrEmpty())
          return false;

        var resolver = Resolver.Empty; // start with default operators and constants
        metadata.GetNamesAndValues(out MetaName[] names, out MetaValue[] metas);

        // safes is index-aligned with names and metas, so position i refers to the same entry in
        // all three arrays.
        var safes = names.Convert(n => CSharpifyMetaName(n.ToString()));

        // Each free variable binds to the first name whose raw text or hashed form equals it. Any
        // free variable that finds no match fails the whole evaluation, except "x".
        foreach (string u in expression.Undeclareds)
        {
          bool matched = false;
          for (int i = 0; i < names.Length; ++i)
          {
            if (string.Equals(names[i].ToString(), u, StringComparison.InvariantCulture))
            {
              matched = true;
              resolver = resolver.Append(u, metas[i].InternalData);
              break;
            }

            if (string.Equals(safes[i], u, StringComparison.InvariantCulture))
            {
              matched = true;
              resolver = resolver.Append(u, metas[i].InternalData);
              break;
            }
          }

          if (!matched)
          {
            // "x" stands for the filter's most relevant name. It is resolved through that name, or
            // through "x" itself when none was given.
            if (string.Equals(u, "x"))
            {
              if (metadata.Resolve(x ?? u, out MetaValue xm))
              {
                resolver = resolver.Append(u, xm.InternalData);
                continue;
              }
            }

            // unrecognised named variable - fail
            return false;
          }
        }

        try
        {
          result = expression.Evaluate(resolver);
          return true;
        }
        catch
        {
          return false;
        }
      }

      /// <summary>
      /// Translates tokens into C# operators, so "and" becomes "&amp;&amp;" and "=" becomes "==".
      /// Identifiers that are not valid variable names are wrapped in single quotes so
      /// ExpressionWithMetaNames will hash them.
      /// </summary>
      public static ExpressionFilter TryCreate(Fragment[] fragments)
      {
        var sb = new StringBuilder();
        string x = null;

        foreach (var f in fragments)
        {
          switch (f.Token)
          {
            case Token.Whitespace: sb.Append(' '); break;
            case Token.Or: sb.Append("||"); break;
            case Token.And: sb.Append("&&"); break;
            case Token.Xor: sb.Append("^"); break;
            case Token.Equal: sb.Append("=="); break;
            case Token.Unequal: sb.Append("!="); break;

            case Token.Identifier:
              string unquoted = f.Text.UnquoteSingle();
              // The first identifier in the text becomes the name that "x" and
              // MostRelevantMetaName refer to.
              x = x ?? unquoted;
              if (Prose.IsVariableName(unquoted, out _))
                sb.Append(unquoted);
              else
                sb.Append($"'{unquoted}'");
              break;
            default:
              sb.Append(f.Text);
              break;
          }
        }

        // Trimmed because whitespace tokens are emitted as spaces, which can leave them at either
        // end.
        return TryCreate(x, sb.ToString().Trim());
      }

      public static ExpressionFilter TryCreate(string x, string expression)
      {
        var exp = ExpressionWithMetaNames(expression);
        if (exp == null)
          return null;

        return new ExpressionFilter(expression, x, exp);
      }

      public ExpressionFilter(string userText, string x, Expression expression)
      {
        // If no user text is given, the expression's own code is used for display.
        UserText = userText ?? expression?.UserCode;
        Expression = expression;
        MostRelevantMetaName = x ?? string.Empty;
      }

      public string UserText { get; }
      public Expression Expression { get; }

      public override string ToString() => UserText;

      public override bool Equals(RuleFilter other)
      {
        if (other is ExpressionFilter o)
          return string.Equals(Expression?.UserCode, o.Expression?.UserCode, StringComparison.Ordinal);

        return false;
      }

      public override bool Applies(MetaData meta)
      {
        // Only bool and int results can pass. An int passes when it is nonzero, and any other
        // type, such as a double, yields false.
        if (EvaluateExpression(Expression, meta, MostRelevantMetaName, out object result))
        {
          if (result is bool b)
            return b;
          if (result is int i)
            return i != 0;
        }

        return false;
      }

      public override string MostRelevantMetaName { get; }
    }

    [IoId("00000000-7047-46b1-b3bf-679678e7b29b")]
    internal sealed class BooleanFilter : RuleFilter
    {
      public BooleanFilter(RuleFilter a, RuleFilter b, BOP op)
      {
        A = a ?? throw new ArgumentNullException(nameof(a));
        B = b ?? throw new ArgumentNullException(nameof(b));
        Operator = op;
      }

      public enum BOP
      {
        AND,
        OR,
        XOR
      }

      public BOP Operator { get; }
      public RuleFilter A { get; }
      public RuleFilter B { get; }

      public override string ToString()
      {
        string a = A.ToString();
        string b = B.ToString();

        // Nested boolean operands are bracketed so the text shows the tree. A chain built by
        // CombineSequence therefore prints as "(a & b) | c".
        if (A is BooleanFilter)
          a = "(" + a + ")";
        if (B is BooleanFilter)
          b = "(" + b + ")";

        string op = "?";
        switch (Operator)
        {
          case BOP.OR: op = "|"; break;
          case BOP.AND: op = "&"; break;
          case BOP.XOR: op = "^"; break;
        }

        return a + " " + op + " " + b;
      }

      public override bool Equals(RuleFilter other)
      {
        if (other is BooleanFilter o)
        {
          if (Operator != o.Operator)
            return false;
          if (!A.Equals(o.A))
            return false;
          if (!B.Equals(o.B))
            return false;

          return true;
        }

        return false;
      }

      public override bool Applies(MetaData meta)
      {
        switch (Operator)
        {
          case BOP.AND: return A.Applies(meta) && B.Applies(meta);
          case BOP.OR: return A.Applies(meta) || B.Applies(meta);
          // XOR evaluates both sides, while AND and OR stop early as && and || do.
          case BOP.XOR: bool a = A.Applies(meta); bool b = B.Applies(meta); return a != b;
          default: throw new InvalidOperationException("Unrecognised boolean operator: " + Operator.ToString());
        }
      }

      public override string MostRelevantMetaName => A.MostRelevantMetaName ?? B.MostRelevantMetaName;
    }

    /// <summary>
    /// A private constructor lets only the nested classes derive from RuleFilter.
    /// </summary>
    private RuleFilter() { }

    /// <summary>
    /// The hash comes from the text form produced by each subclass's ToString.
    /// </summary>
    public override int GetHashCode() => ToString().GetHashCode();
    public override bool Equals(object obj) => (obj is RuleFilter x) && Equals(x);

    /// <summary>
    /// Returns null with error left null when the input holds only whitespace and comments. error
    /// is set only after both the structured and the expression attempts fail.
    /// </summary>
    internal static RuleFilter Parse(Fragment[] fragments, out string error)
    {
      error = null;

      // the trimmed up units (removing all whitespace)
      var units = new List<Unit>(fragments.Length);
      foreach (var f in fragments)
      {
        if (f.Token == Token.Whitespace || f.Token == Token.Comment)
          continue;

        units.Add(new Unit(f, null));
      }

      if (units.Count == 0)
        return null;

      // Brackets are unwrapped first, so "(width) > 5" can still be folded into a single
      // comparison.
      CleanBrackets(units);
      var any = FindAnyFilter(units);
      if (any != null)
        return any;

      // If the structured path fails, parsing falls through to the expression path, which uses the
      // original fragments, whitespace included.
      if (CombineComparisonFilters(units))
      {
        if (CreateNameExistsFilters(units))
        {
          var rf = CombineBooleanFilters(units);
          if (rf != null)
            return rf;
        }
      }

      var ef = ExpressionFilter.TryCreate(fragments);
      if (ef != null)
        return ef;

      error = "Filter could not be parsed.";
      return null;
    }

    private static RuleFilter FindAnyFilter(List<Unit> units)
    {
      if (units.Count == 1)
      {
        // A lone "*", "any" or "all" matches everything, in any letter case.
        string t = units[0].Fragment.Text.ToLowerInvariant();
        if (t == "*" || t == "any" || t == "all")
          return new AnyFilter();
      }

      return null;
    }

    private static void CleanBrackets(List<Unit> units)
    {
      // The search stops before the last unit, because an opening bracket there could not enclose
      // anything.
      int findOpen(int start)
      {
        for (int i = start; i < units.Count - 1; i++)
        {
          if (units[i].Fragment.Token == Token.RoundOpen)
            return i;
        }

        return -1;
      }

      int findClose(int open)
      {
        int nest = 0;

        // The count starts at the opening bracket itself, so the first time it returns to zero
        // marks its matching close.
        for (int i = open; i < units.Count; i++)
        {
          if (units[i].Fragment.Token == Token.RoundOpen)
            nest++;
          else if (units[i].Fragment.Token == Token.RoundClose)
          {
            nest--;
            if (nest == 0)
              return i;
          }
        }

        return -1;
      }

      // Passes repeat until one makes no change, capped at 10000. For example, "((a))" loses its
      // inner pair in the first pass and its outer pair in the second.
      for (int i = 0; i < 10000; ++i)
      {
        int open = 0;
        bool changed = false;

        for (; ; )
        {
          open = findOpen(open);
          if (open < 0)
            break;

          int close = findClose(open);
          if (close < 0)
            break;

          // unpack brackets which contain nothing else
          var range = units.GetRange(open + 1, close - open - 1);
          range.RemoveAll(u => u.Fragment.Token == Token.Whitespace);

          if (range.Count == 1)
          {
            // Removes the contents and the closing bracket, then puts the single inner unit in the
            // slot of the opening bracket.
            units.RemoveRange(open + 1, close - open);
            units[open] = range[0];
            changed = true;
          }

          open++;
        }

        if (!changed)
          break;
      }
    }

    private static bool CombineComparisonFilters(List<Unit> units)
    {
      // An identifier compared with an identifier, literal or number becomes a MetaFilter. A
      // number on the left with an identifier on the right becomes a MetaFilter with the operands
      // swapped and the operator remapped. Any other pairing around a comparison fails the whole
      // structured path.
      for (int i = 1; i < units.Count - 1; i++)
      {
        var op = units[i];
        if (!op.Fragment.Token.IsComparisonOperator())
          continue;

        var a = units[i - 1];
        var b = units[i + 1];

        var at = a.Fragment.Token;
        var bt = b.Fragment.Token;

        if (at == Token.Identifier && (bt == Token.Identifier || bt == Token.Literal || bt == Token.Numeric))
        {
          var rf = MetaFilter.NameCompares(a.Fragment.Text, op.Fragment.Token.ToMetaOperator(), b.Fragment.Text);
          units.RemoveRange(i, 2);
          units[i - 1] = new Unit(null, rf);
          // The three units collapse into one at i-1, so stepping back makes the loop resume at
          // the unit that followed the right operand.
          i--;
        }
        else if (at == Token.Numeric && bt == Token.Identifier)
        {
          MetaOperator neg = MetaOperator.None;

          switch (op.Fragment.Token)
          {
            case Token.Equal: neg = MetaOperator.Equals; break;
            case Token.Unequal: neg = MetaOperator.NotEquals; break;
            case Token.Smaller: neg = MetaOperator.LargerThanOrEqual; break;
            case Token.SmallerOrEqual: neg = MetaOperator.LargerThan; break;
            case Token.Larger: neg = MetaOperator.SmallerThanOrEqual; break;
            case Token.LargerOrEqual: neg = MetaOperator.SmallerThan; break;
          }

          var rf = MetaFilter.NameCompares(b.Fragment.Text, neg, a.Fragment.Text);
          units.RemoveRange(i, 2);
          units[i - 1] = new Unit(null, rf);
          i--;
        }
        else
          return false;
      }

      return true;
    }

    /// <summary>
    /// Any identifier not used by a comparison becomes a presence test, so "width &amp; height"
    /// needs both names. This step never fails.
    /// </summary>
    private static bool CreateNameExistsFilters(List<Unit> units)
    {
      for (int i = 0; i < units.Count; i++)
      {
        if (units[i].Fragment != null && units[i].Fragment.Token == Token.Identifier)
        {
          var rf = MetaFilter.NameExists(units[i].Fragment.Text);
          units[i] = new Unit(null, rf);
        }
      }

      return true;
    }

    /// <summary>
    /// Groups are reduced innermost first. The first closing bracket pairs with the nearest opening
    /// bracket before it, and its contents become one filter. For example, "a &amp; (b | c)"
    /// becomes "a &amp; F", and F is then combined with a.
    /// </summary>
    private static RuleFilter CombineBooleanFilters(List<Unit> units)
    {
      while (units.Count > 0)
      {
        int eI = units.FindIndex(u => u.Fragment != null && u.Fragment.Token == Token.RoundClose);

        // if we dont find a bracket close, simply combine entire list
        if (eI >= 0)
        {
          // bracket close first, only process from open to close bracket.
          int sI = units.FindLastIndex(eI, u => u.Fragment != null && u.Fragment.Token == Token.RoundOpen);

          // broken brackets
          if (sI < 0)
            return null;

          // combine elements between brackets, if they combine - collapse all to a single instance
          var rf = CombineSequence(units.GetRange(sI + 1, eI - sI - 1));
          if (rf == null)
            return null;

          // replace sequence with combined filter
          units.RemoveRange(sI + 1, eI - sI);
          units[sI] = new Unit(null, rf);
        }
        else
        {
          // there may be a broken bracket open somewhere...
          if (units.FindIndex(u => u.Fragment != null && u.Fragment.Token == Token.RoundOpen) >= 0)
            return null;

          return CombineSequence(units);
        }
      }

      return null;
    }

    /// <summary>
    /// Expects filter, operator, filter and so on, hence an odd count. The chain is folded left to
    /// right with no precedence, so "a | b &amp; c" means "(a | b) &amp; c".
    /// </summary>
    private static RuleFilter CombineSequence(List<Unit> units)
    {
      // then all boolean operators are consistent and can simply be walked resulting in the same answer
      if (units.Count % 2 == 0)
        return null;

      RuleFilter result = units[0].Filter;
      if (result == null)
        return null;

      for (int i = 1; i < units.Count - 1; i += 2)
      {
        // A slot that should hold an operator but holds a filter, or a token that is not a boolean
        // operator, makes the sequence invalid.
        if (units[i].Fragment == null || !units[i].Fragment.Token.IsBooleanOperator())
          return null;
        if (units[i + 1].Filter == null)
          return null;

        var op = units[i].Fragment.Token.ToBooleanOperator();
        result = new BooleanFilter(result, units[i + 1].Filter, op);
      }

      return result;
    }

    [DebuggerDisplay("{ToString()}")]
    private sealed class Unit
    {
      /// <summary>
      /// A unit holds either a raw token or a filter built from earlier steps, never both. The
      /// parse steps replace units in place as they turn tokens into filters.
      /// </summary>
      public readonly Fragment Fragment;
      public readonly RuleFilter Filter;

      public Unit(Fragment fragment, RuleFilter filter)
      {
        Fragment = fragment;
        Filter = filter;
      }

      public override string ToString() => Fragment?.ToString() ?? Filter?.ToString() ?? "unset";
    }
  }
}
