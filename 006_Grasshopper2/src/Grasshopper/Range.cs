using System;
using System.Linq;
using System.Numerics;
using System.Collections.Generic;

using Grasshopper.Extensions;

namespace Grasshopper
{
  /// <summary>
  /// Creates numeric ranges from a range notation that is similar to Rhino's Plot tokens.
  /// </summary>
  public static class Range
  {
    #region Range analysis and construction

    /// <summary>
    /// Entry point. It sanitises the notation, tokenises and validates it, then builds ranges.
    /// Exactly one of the out arrays is set and the other stays null. Throws on empty or
    /// whitespace-only text and on any syntax error. Example: "1..5" gives integers =
    /// [[1,2,3,4,5]].
    /// </summary>
    public static void ParseRangeExpression(string notation, out int[][] integers, out double[][] decimals)
    {
      if (string.IsNullOrWhiteSpace(notation))
        throw new ArgumentException("The notation may not be empty.");

      // Runs of three or more dots collapse to two, so ".." and "..." both mean the range
      // operator.
      notation = notation.ReplaceRepeatedly("...", "..");
      // Each ".." becomes the single char '…', because the tokeniser works one char at a time and
      // needs one symbol for the operator; a lone '.' stays part of a decimal number.
      notation = notation.Replace("..", "…");
      // Round brackets are taken as square ones, so "(" and "[" both open a group.
      notation = notation.Replace("(", "[");
      notation = notation.Replace(")", "]");

      ParseRangeTokens(TokeniseRangeExpression(notation), out integers, out decimals);
    }

    /// <summary>
    /// Individual range tokens in a range notation.
    /// </summary>
    internal enum RangeToken
    {
      Number,
      DotDot,
      Literal,
      Count,
      Rough,
      BeginGroup,
      EndGroup,
      EndOfNotation
    }

    /// <summary>
    /// The type of range that a range notation denotes.
    /// </summary>
    internal enum RangeKind
    {
      None,
      StartEnd,
      StartCount,
      StartEndStep,
      StartEndCount,
      StartEndRough,
      StartCountStep,
    }

    internal struct RangeElement
    {
      private readonly RangeToken m_symbol;
      private readonly RangeNumber m_number;

      public RangeElement(RangeToken symbol)
      {
        m_symbol = symbol;
        m_number = default(RangeNumber);
      }
      public RangeElement(RangeNumber number)
      {
        m_symbol = RangeToken.Number;
        m_number = number;
      }

      public RangeToken Token => m_symbol;
      public RangeNumber Number => m_number;

      public override string ToString()
      {
        switch (Token)
        {
          case RangeToken.DotDot:
            return "..";
          case RangeToken.BeginGroup:
            return "[";
          case RangeToken.EndGroup:
            return "]";
          case RangeToken.Literal:
            return "†";
          case RangeToken.Count:
            return "#";
          case RangeToken.Rough:
            return "~";
          case RangeToken.Number:
            return Number.ToString();
          case RangeToken.EndOfNotation:
            return "⸫";
        }

        return "??";
      }
    }

    internal struct RangeNumber
    {
      public RangeNumber(double value)
      {
        if (double.IsNaN(value))
          throw new ArgumentException("Value may not be NaN.");
        if (double.IsInfinity(value))
          throw new ArgumentException("Value may not be infinite.");

        Decimal = value;
        Integer = 0;
        IsInteger = false;
      }
      public RangeNumber(int value)
      {
        Decimal = 0;
        Integer = value;
        IsInteger = true;
      }

      public static RangeNumber Parse(string expression)
      {
        if (Maths.Parse(expression, out int number))
          return new RangeNumber(number);
        if (Maths.Parse(expression, out double numberʹ))
          return new RangeNumber(numberʹ);

        throw new ArgumentException($"Could not parse '{expression}' as a numeric value.");
      }

      public double Decimal { get; }
      public int Integer { get; }
      public bool IsDecimal => !IsInteger;
      public bool IsInteger { get; }

      public override string ToString()
      {
        if (IsInteger)
          return Integer.ToString();
        return Decimal.ToString();
      }
    }

    #region Tokeniser

    /// <summary>
    /// Attempts to convert a character <paramref name="c"/> to a matching <see cref="RangeToken"/>.
    /// </summary>
    /// <param name="c">Character to parse.</param>
    /// <param name="token">Output token.</param>
    /// <returns>True if a matching token was returned. False if the character is literal.</returns>
    internal static bool TryTokeniseChar(char c, out RangeToken token)
    {
      switch (c)
      {
        case '…':
          token = RangeToken.DotDot;
          return true;
        case '[':
          token = RangeToken.BeginGroup;
          return true;
        case ']':
          token = RangeToken.EndGroup;
          return true;
        case '#':
          token = RangeToken.Count;
          return true;
        case '~':
          token = RangeToken.Rough;
          return true;
      }

      token = RangeToken.EndOfNotation;
      return false;
    }

    /// <summary>
    /// Converts a range <paramref name="notation"/> string into a list
    /// of <see cref="RangeElement"/>s.
    /// </summary>
    /// <param name="notation">Pre-sanitised range expression.</param>
    /// <returns>An array of tokens that describe a legal range expression.</returns>
    private static RangeElement[] TokeniseRangeExpression(string notation)
    {
      // Bootstrap tokeniser.
      var tokens = new List<RangeElement>(notation.Length);
      // The pending attribute for the next number or group. Every number and every group start is
      // emitted as an attribute token followed by the value, so the stream always alternates
      // attribute/value. Literal means no '#' or '~' came before it.
      var attribute = RangeToken.Literal;

      // Grok the provided notation.
      for (int i = 0; i < notation.Length; i++)
      {
        RangeToken symbol;
        if (TryTokeniseChar(notation[i], out symbol))
        {
          // Admit control tokens.
          switch (symbol)
          {
            case RangeToken.Count:
              {
                // Only one attribute may come before a value; "##3" and "~#3" are rejected here.
                if (attribute != RangeToken.Literal)
                  throw new Exception("A '#' token cannot follow another '#' or '~' token.");
                attribute = RangeToken.Count;
                continue;
              }
            case RangeToken.Rough:
              {
                if (attribute != RangeToken.Literal)
                  throw new Exception("A '~' token cannot follow another '#' or '~' token.");
                attribute = RangeToken.Rough;
                continue;
              }

            // These tokens can follow a full element.
            case RangeToken.BeginGroup:
              {
                // A group carries the pending attribute just like a number does. That is how
                // "1#[2..3]" marks the whole group as a count.
                tokens.Add(new RangeElement(attribute));
                tokens.Add(new RangeElement(symbol));
                attribute = RangeToken.Literal;
                continue;
              }
            case RangeToken.EndGroup:
              {
                // A '#' or '~' must be followed by a value, so it cannot come right before ']' or
                // '..'.
                if (attribute != RangeToken.Literal)
                  throw new Exception("The ']' operator cannot follow a'#' or '~' token.");
                // The attribute is not reset here. It is already Literal because of the check
                // above.
                tokens.Add(new RangeElement(symbol));
                continue;
              }
            case RangeToken.DotDot:
              {
                if (attribute != RangeToken.Literal)
                  throw new Exception("The '..' operator cannot follow a'#' or '~' token.");
                tokens.Add(new RangeElement(symbol));
                continue;
              }
          }
        }

        // Numbers.
        if (!char.IsWhiteSpace(notation[i]))
        {
          // Find end of token.
          int j = i + 1;
          // The number text runs until the next control char. Whitespace inside it is kept, and
          // Maths.Parse decides whether such text is valid.
          string s = notation[i].ToString();
          while (j < notation.Length)
          {
            RangeToken sym;
            // The '~' and '#' tests duplicate what TryTokeniseChar already covers, so removing
            // them changes nothing.
            if (TryTokeniseChar(notation[j], out sym) || notation[j] == '~' || notation[j] == '#')
              break;
            s += notation[j];
            j++;
          }
          // i moves to the last char taken, so the loop's i++ lands on the terminator.
          i = j - 1;

          // Anything that isn't a control char or whitespace must parse as a number, or an
          // ArgumentException is raised here.
          RangeNumber number = RangeNumber.Parse(s);

          tokens.Add(new RangeElement(attribute));
          tokens.Add(new RangeElement(number));
          attribute = RangeToken.Literal;
        }
      }

      // The terminator lets the parser look one token ahead without bounds checks.
      // HarvestNextElement reads elements[index + 1], and that read relies on this token being
      // present.
      tokens.Add(new RangeElement(RangeToken.EndOfNotation));

      // Return tokens.
      var elements = tokens.ToArray();
      // The parser below assumes this validation already passed, so it keeps its own checks
      // minimal.
      ValidateRangeTokens(elements);
      return elements;
    }
    /// <summary>
    /// Verifies whether the provided list of <see cref="RangeElement"/>s
    /// describes a valid range expression.
    /// </summary>
    /// <param name="elements">List of elements to verify.</param>
    private static void ValidateRangeTokens(RangeElement[] elements)
    {
      #region Validate token combinations

      if (elements.Length == 0)
        throw new Exception("Range expression may not be empty.");
      if (elements.Last().Token != RangeToken.EndOfNotation)
        throw new Exception("Range expression syntax must end with an 'End-of-Notation' token.");
      // Any legal notation starts with a value, and every value is preceded by an attribute. A
      // Literal first token therefore means the notation did not open with '#' or '~'.
      if (elements[0].Token != RangeToken.Literal)
        throw new Exception("Range expression syntax must start with the 'Literal' token.");

      Func<int, bool> IsAttribute = delegate (int index)
      {
        if (elements[index].Token == RangeToken.Literal) return true;
        if (elements[index].Token == RangeToken.Count) return true;
        if (elements[index].Token == RangeToken.Rough) return true;
        return false;
      };

      // Stack depth 1 means top level and depth 2 means inside a group. The top entry counts the
      // '..' operators seen in the current unit.
      var groupFlags = new Stack<int>();
      groupFlags.Push(0);

      // The first token (checked above) and the last token (the terminator) are skipped.
      for (int i = 1; i < elements.Length - 1; i++)
      {
        switch (elements[i].Token)
        {
          // Attributes.
          case RangeToken.Literal:
          case RangeToken.Count:
          case RangeToken.Rough:
            // Attributes can occur anywhere.
            break;

          case RangeToken.Number:
            if (!IsAttribute(i - 1))
              throw new Exception("Every numeric token in a range expression syntax must be preceded by an attribute."); // ∄ 1[1..2]/2 ∃ 1#2
            break;

          // More Control tokens.
          case RangeToken.DotDot:
            // '..' may follow a number or a closed group, as in "1[2..3]..4".
            if (elements[i - 1].Token != RangeToken.Number && elements[i - 1].Token != RangeToken.EndGroup)
              throw new Exception("Range operators '..' must be preceded by a numeric token.");

            int op = groupFlags.Pop() + 1;
            groupFlags.Push(op);

            // Two '..' allow start, end and step, as in "a..b..c". A third one has no meaning.
            if (op == 3)
              throw new Exception("No more than two '..' operators are allowed per range unit."); // ∄ 1[2..3..4..5]

            break;
          case RangeToken.BeginGroup:
            // A depth other than 1 means a group is already open. Only one level of grouping is
            // supported.
            if (groupFlags.Count != 1)
              throw new Exception("Nested groups are not supported in range expressions."); // ∄ 1([2..3]..4)
            if (!IsAttribute(i - 1))
              throw new Exception("Every group start token in a range expression syntax must be preceded by an attribute."); // ∃ 1#[1..2]/2

            groupFlags.Push(0);
            break;
          case RangeToken.EndGroup:
            // Depth 2 means exactly one group is open for this ']' to close.
            if (groupFlags.Count != 2)
              throw new Exception("Group end braces do not line up with group start braces."); // ∄ 1[2..3..]..4
            if (elements[i - 1].Token != RangeToken.Number)
              throw new Exception("Group end braces must be preceded by a numeric token."); // ∄ 1[2..[3]]..4

            // A group must hold a range such as [2..3]. A bare number in brackets is rejected.
            if (groupFlags.Pop() == 0)
              throw new Exception("A range expression unit must have at least a single '..' operator."); // ∄ 1[2,3]4
            break;

          // Errors.
          case RangeToken.EndOfNotation:
            throw new Exception("An 'End-of-Notation' token may not appear in the middle of a range expression syntax."); // ∄ 1[2..3⸫4..5

          default:
            throw new Exception($"Unrecognised token in range expression syntax: {elements[i].Token}.");
        }
      }

      // A group opened and never closed leaves a second entry on the stack.
      if (groupFlags.Count != 1)
        throw new Exception("Group start braces do not line up with group end braces.");

      #endregion
    }

    #endregion

    #region Parser

    /// <summary>
    /// This method cuts the first token from the beginning of a list
    /// of range <paramref name="elements"/> and returns it. This method
    /// assumes that <paramref name="elements"/> is a valid range
    /// expression.
    /// </summary>
    /// <param name="elements">Elements to modify.</param>
    /// <returns>Removed element.</returns>
    private static RangeElement[] HarvestNextElement(ref RangeElement[] elements)
    {
      int index = FindEndOfElement(elements, 0);
      if (index < 0)
      {
        elements = new RangeElement[0];
        return elements;
      }

      var harvestedElement = elements.Slice(0, index + 1);

      // Safe to read because the last element is always the terminator and index points before it.
      if (elements[index + 1].Token == RangeToken.DotDot)
      {
        elements = elements.RemoveRange(0, index + 2);
        return harvestedElement;
      }

      elements = elements.RemoveRange(0, index + 1);
      return harvestedElement;
    }
    /// <summary>
    /// Finds the index for the last token of an element that starts
    /// at <paramref name="index"/>. An element can be a number, a
    /// many dimensional array of numbers, or a number list.
    /// </summary>
    /// <param name="elements">Elements to analyse.</param>
    /// <param name="index">Start index of the first element.</param>
    /// <returns>The index of the last token in the first element.</returns>
    private static int FindEndOfElement(RangeElement[] elements, int index)
    {
      switch (elements[index].Token)
      {
        // This element has at least one attribute token and one number token.
        case RangeToken.Literal:
        case RangeToken.Count:
        case RangeToken.Rough:

          // If this element has one attribute, return the number's index.
          if (elements[index + 1].Token == RangeToken.Number)
            return index + 1;

          // If this element has one attribute and one group, return the matching end group index.
          if (elements[index + 1].Token == RangeToken.BeginGroup)
            for (int i = index + 2; i < elements.Length; i++)
              if (elements[i].Token == RangeToken.EndGroup)
                return i;

          // Fail: invalid or unsupported syntax.
          throw new InvalidOperationException("No valid number or group in the range expression.");

        // Fail: no more to analyse.
        case RangeToken.EndOfNotation:
          return -1;

        // Fail: invalid syntax.
        default:
          throw new Exception("Invalid range expression.");
      }
    }

    /// <summary>
    /// Converts a single range unit into a numerical interpretation.
    /// </summary>
    /// <param name="tokens">Tokens in a single range unit.</param>
    /// <returns>A number (int or double) or a number list (int[] or double[]).</returns>
    private static object ParseRangeTokens(RangeElement[] tokens)
    {
      // This element is a single number, so just return it.
      if (tokens == null || tokens.Length <= 1)
        return null;
      if (tokens.Length == 2)
      {
        if (tokens[1].Number.IsInteger)
          return tokens[1].Number.Integer;
        return tokens[1].Number.Decimal;
      }

      // This element is a number list; parse it again.
      tokens = tokens.Slice(2, tokens.Length);
      // The trailing ']' is swapped for a terminator, so the inner tokens form a full notation the
      // outer parser can handle.
      tokens[tokens.Length - 1] = new RangeElement(RangeToken.EndOfNotation);

      int[][] integers;
      double[][] decimals;

      ParseRangeTokens(tokens, out integers, out decimals);

      // Return the first range of the tokens.
      // This shouldn't really do anything because normally
      // when full expressions parser, ParseRangeTokens(RangeElement[])
      // shouldn't be called if we're dealing with collections.
      if (integers != null)
        return integers[0];
      if (decimals != null)
        return decimals[0];

      throw new Exception("Invalid range expression.");
    }
    /// <summary>
    /// Converts a pre-sanitised and validated range notation expression
    /// into an actual range.
    /// </summary>
    /// <param name="elements">Elements to parse.</param>
    /// <param name="integers">Parsed integers.</param>
    /// <param name="decimals">Parsed decimals.</param>
    private static void ParseRangeTokens(RangeElement[] elements, out int[][] integers, out double[][] decimals)
    {
      #region Split expression

      // The elements are harvested in order as start, then end or count, then step. Missing ones
      // come back empty.
      RangeElement[] startElement = HarvestNextElement(ref elements);
      RangeElement[] endElement = HarvestNextElement(ref elements);
      RangeElement[] stepElement = HarvestNextElement(ref elements);

      // Get the kind of range that this notation represents.
      RangeKind rangeKind = DetermineRangeKind(startElement, endElement, stepElement);
      if (rangeKind == RangeKind.None)
        throw new Exception("Unknown range kind.");

      #endregion

      #region Transform numbers

      // These element types are guaranteed to be RangeElement[] introspectable.
      object start = ParseRangeTokens(startElement);   // Start or Base
      object end = ParseRangeTokens(endElement);     // End or Count
      object step = ParseRangeTokens(stepElement);    // Step or Approx Step

      // Convert these over to objects.
      UnifyRangeArguments(start, end, step, rangeKind, out start, out end, out step);

      #endregion

      #region Use number structures

      // Create a proper range.
      // from    int/int[]/double/double[] --- a | a..b | a#b | a[b] | a[b..c] | a..b..c | a#b..c | a#[b..c] | a[b]..c | a[b..c]..d | a#[b..c]..d
      // to      int/int[]/double/double[] --- b | a..b | a#b | a[b] | a[b..c] | a..b..c | a#b..c | a#[b..c] | a[b]..c | a[b..c]..d | a#[b..c]..d
      // step    int/int[]/double/double[] ------- | ------ | ---- | ---- | ------- | a..b..c | --#b..c | ------- | ---- | ------- | ----------
      // count   int/int[]/double[][]      ------- | ------ | -#b --- | ---- | ------- | ------- | -#b..c | a#[b..c] | ---- | ------- | a#[b..c]..d
      // approx  ----------/double[]       ------- | ------ | ---- | ---- | ------- | ------- | ---- | a#[b..c] | ---- | ------- | --#[b..c]..d
      // result  int[][] / double[][]      [a..b]  | [a..b] | [a#b] | [ab] | [a[b..c] | [a..b..c] | [a#b..c] | [a#[b..c]] | [a[b]..c] | [a[b..c]..d] | [a#[b..c]..d]
      switch (rangeKind)
      {
        case RangeKind.StartCountStep:
          ParseStartCountStep(start, end, step, out integers, out decimals);
          break;
        case RangeKind.StartEndCount:
          ParseStartEndCount(start, end, step, out integers, out decimals);
          break;

        // These have ranges that are integers and can be casted.
        case RangeKind.StartCount:
          ParseStartCount(start, end, out integers, out decimals);
          break;

        // Everything else has ranges that are doubles and must be casted.
        case RangeKind.StartEnd:
          ParseStartEnd(start, end, out integers, out decimals);
          break;
        case RangeKind.StartEndRough:
          ParseStartEndRough(start, end, step, out integers, out decimals);
          break;
        case RangeKind.StartEndStep:
          ParseStartEndStep(start, end, step, out integers, out decimals);
          break;

        default:
          throw new Exception($"Unrecognised range expression type: {rangeKind}");
      }

      #endregion
    }

    /// <summary>
    /// The attributes decide the kind. The start must be Literal. The second element is Literal for
    /// an end or '#' for a count. The third, if present, is Literal (step), '#' (count) or '~'
    /// (rough step). Example: "0..10..#4" is StartEndCount. Other combinations give None, which the
    /// caller rejects.
    /// </summary>
    private static RangeKind DetermineRangeKind(RangeElement[] a, RangeElement[] b, RangeElement[] c)
    {
      RangeToken kind0 = a[0].Token;
      RangeToken kind1 = b[0].Token;

      if (kind0 != RangeToken.Literal)
        return RangeKind.None;

      if (c.IsNullOrEmpty())
      {
        if (kind1 == RangeToken.Literal)
          return RangeKind.StartEnd;
        if (kind1 == RangeToken.Count)
          return RangeKind.StartCount;
      }
      else
      {
        RangeToken kind2 = c[0].Token;
        if (kind1 == RangeToken.Literal && kind2 == RangeToken.Literal)
          return RangeKind.StartEndStep;
        if (kind1 == RangeToken.Literal && kind2 == RangeToken.Count)
          return RangeKind.StartEndCount;
        if (kind1 == RangeToken.Literal && kind2 == RangeToken.Rough)
          return RangeKind.StartEndRough;
        if (kind1 == RangeToken.Count && kind2 == RangeToken.Literal)
          return RangeKind.StartCountStep;
      }

      return RangeKind.None;
    }
    /// <summary>
    /// Makes the values fit one constructor overload. If any value is an array, all values become
    /// arrays, and null stays null so a missing step remains absent.
    /// </summary>
    private static void UnifyRangeArguments(object a, object b, object c, RangeKind kind, out object aʹ, out object bʹ, out object cʹ)
    {
      aʹ = a;
      bʹ = b;
      cʹ = c;

      bool areCollections = aʹ is Array || bʹ is Array || cʹ is Array;
      if (areCollections)
      {
        aʹ = NullOrNonArrayToArray(aʹ);
        bʹ = NullOrNonArrayToArray(bʹ);
        cʹ = NullOrNonArrayToArray(cʹ);
      }

      // For arrays this looks only at the first item. An empty array would throw inside
      // IsCollectionOfDecimals.
      bool iscollectionA = IsCollectionOfDecimals(aʹ);
      bool iscollectionB = IsCollectionOfDecimals(bʹ);
      bool iscollectionC = IsCollectionOfDecimals(cʹ);

      switch (kind)
      {
        // Convert integers to double when appropriate to implicitly
        // trigger Range functions with double[] inputs.
        case RangeKind.StartCountStep:
          // The count (b) stays int, because the constructors take int counts. Only start and step
          // are widened.
          if (iscollectionA || iscollectionC)
          {
            aʹ = CollectionToDoubles(aʹ);
            cʹ = CollectionToDoubles(cʹ);
          }
          break; // Integer step if a double is needed.
        case RangeKind.StartEndCount:
          // The count in the third slot stays int, so only start and end are widened.
          if (iscollectionA || iscollectionB)
          {
            aʹ = CollectionToDoubles(aʹ);
            bʹ = CollectionToDoubles(bʹ);
          }
          break; // Integer step if a double is needed.

        // The group method needs to be called if StartCount is a collection.
        // The StartCount method will do all the necessary casting.
        case RangeKind.StartCount:
          break;

        // If we've got double collections in the mix, then they're all double collections.
        default:
          if (iscollectionA || iscollectionB || iscollectionC)
          {
            aʹ = CollectionToDoubles(aʹ);
            bʹ = CollectionToDoubles(bʹ);
            cʹ = CollectionToDoubles(cʹ);
          }
          break;
      }
    }

    #region Range constructors

    private static void ParseStartEnd(object a, object b, out int[][] integers, out double[][] decimals)
    {
      integers = null;
      decimals = null;

      // from (int/double/int[]/double[], int/double/int[]/double[]) to
      // create[i] -------------------------- to
      if (a is int)
      {
        integers = new[] { CreateRange((int)a, (int)b) };
        return;
      }
      if (a is double)
      {
        decimals = new[] { CreateRange((double)a, (double)b) };
        return;
      }
      if (a is int[])
      {
        integers = CreateRanges((int[])a, (int[])b);
        return;
      }
      if (a is double[])
      {
        decimals = CreateRanges((double[])a, (double[])b);
        return;
      }
    }
    private static void ParseStartEndStep(object a, object b, object c, out int[][] integers, out double[][] decimals)
    {
      integers = null;
      decimals = null;

      // from (int/double/int[]/double[], int/double/int[]/double[]) to (int/int[])/stepsize
      // create[i] --------------------------------------------------- to
      if (a is int)
      {
        integers = new[] { CreateRangeWithStepSize((int)a, (int)b, (int)c) };
        return;
      }
      if (a is double)
      {
        decimals = new[] { CreateRangeWithStepSize((double)a, (double)b, (double)c) };
        return;
      }
      if (a is int[])
      {
        integers = CreateRangesWithStepSize((int[])a, (int[])b, (int[])c);
        return;
      }
      if (a is double[])
      {
        decimals = CreateRangesWithStepSize((double[])a, (double[])b, (double[])c);
        return;
      }
    }
    private static void ParseStartEndCount(object a, object b, object c, out int[][] integers, out double[][] decimals)
    {
      integers = null;
      decimals = null;

      // from (int/double/int[]/double[], int/double/int[]/double[]) to (int/double/int[]/double[]) stepCount
      // create[i] --------------------------------------------------- to -------------------------- stepCount
      if (a is int)
      {
        decimals = new[] { CreateRangeWithStepCount((int)a, (int)b, (int)c) };
        return;
      }
      if (a is double)
      {
        // The count cast to int throws if the user wrote a decimal count.
        decimals = new[] { CreateRangeWithStepCount((double)a, (double)b, (int)c) };
        return;
      }
      if (a is int[])
      { // b == int[] (it has to be for Count to be valid.
        decimals = CreateRangesWithStepCount((int[])a, (int[])b, (int[])c);
        return;
      }
      if (a is double[])
      {
        decimals = CreateRangesWithStepCount((double[])a, (double[])b, (int[])c);
        return;
      }
    }
    private static void ParseStartEndRough(object a, object b, object c, out int[][] integers, out double[][] decimals)
    {
      integers = null;
      decimals = null;

      // from (int/double/int[]/double[], int/double/int[]/double[]) to (int/double/int[]/double[])/approximateStepSize
      // create[i] --------------------------------------------------- to ------------------------------------------
      if (a is int)
      {
        decimals = new[] { CreateRangeWithApproximateStepSize((int)a, (int)b, (int)c) };
        return;
      }
      if (a is double)
      {
        decimals = new[] { CreateRangeWithApproximateStepSize((double)a, (double)b, (double)c) };
        return;
      }
      if (a is int[])
      { // b == int[] (it has to be for Rough to be valid).
        // Int arrays are widened here because the approximate step only has a double overload.
        decimals = CreateRangesWithApproximateStepSize(((int[])a).Convert(x => (double)x), ((int[])b).Convert(x => (double)x), ((int[])c).Convert(x => (double)x));
        return;
      }
      if (a is double[])
      {
        decimals = CreateRangesWithApproximateStepSize((double[])a, (double[])b, (double[])c);
        return;
      }
    }
    private static void ParseStartCount(object a, object b, out int[][] integers, out double[][] decimals)
    {
      integers = null;
      decimals = null;

      // from (int/double/int[]/double[], int/double/int[]/double[]) to (int/double/int[]/double[]) stepCount
      // create[i] --------------------------------------------------- to --------------------------
      if (a is int)
      {
        integers = new[] { CreateRangeWithStepCount((int)a, (int)b) };
        return;
      }
      if (a is double)
      {
        decimals = new[] { CreateRangeWithStepCount((double)a, (int)b) };
        return;
      }
      if (a is int[])
      {
        integers = CreateRangesWithStepCount((int[])a, (int[])b);
        return;
      }
      if (a is double[])
      {
        decimals = CreateRangesWithStepCount((double[])a, (int[])b);
        return;
      }
    }
    private static void ParseStartCountStep(object a, object b, object c, out int[][] integers, out double[][] decimals)
    {
      integers = null;
      decimals = null;

      // from (int/double/int[]/double[], int/double/int[]/double[])  stepCount (int/double/int[]/double[])
      // create[i] --------------------------------------------------- stepCount --------------------------
      if (a is int)
      {
        integers = new[] { CreateRangeWithStepCountAndStepSize((int)a, (int)b, (int)c) };
        return;
      }
      if (a is double)
      {
        decimals = new[] { CreateRangeWithStepCountAndStepSize((double)a, (int)b, (double)c) };
        return;
      }
      if (a is int[])
      {
        integers = CreateRangesWithStepCountAndStepSize((int[])a, (int[])b, (int[])c);
        return;
      }
      if (a is double[])
      { // c == double[]
        decimals = CreateRangesWithStepCountAndStepSize((double[])a, (int[])b, (double[])c);
        return;
      }
    }

    #endregion

    #region Pure integer range factories

    /// <summary>
    /// <para>Converts a 'from' integer value and a 'to' integer value
    /// into an integer range. This overload assumes a step size of +/- 1.</para>
    /// <para>The generated range <b>is inclusive</b> of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <returns>An integer range that has a step size of +/- 1.</returns>
    public static int[] CreateRange(int from, int to)
    {
      // [1,2,3,4,5]
      return CreateRangeWithStepSize(from, to, 1);
    }
    /// <summary>
    /// <para>Converts a 'from' integer value and a 'to' integer value
    /// into an integer range that takes steps of size <paramref name="stepSize"/>.</para>
    /// <para>The generated range <b>is inclusive</b> of 'from' but <b>is not inclusive</b>
    /// of 'to'.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <param name="stepSize">Minimum step size for the range.</param>
    /// <returns>An integer range that has a step size of <paramref name="stepSize"/>.</returns>
    public static int[] CreateRangeWithStepSize(int from, int to, int stepSize)
    {
      // Handled up front, because otherwise the else branch would treat from == to as descending.
      if (from == to)
        return new[] { from };

      // The step sign is forced to match the direction, so a negative step given for an ascending
      // range still moves toward the end.
      if (from < to)
      {
        stepSize = Math.Abs(stepSize);
        // The end is pushed out by one so it is included, on the assumption that ArrayTo stops
        // before its bound. Example: 1..5 step 1 ends at 5; 1..6 step 2 gives 1,3,5.
        to += 1;
      }
      else
      {
        stepSize = -Math.Abs(stepSize);
        to -= 1;
      }

      return from.ArrayTo(to, stepSize);
    }

    /// <summary>
    /// <para>Creates an integer range which inclusively goes from 0 to <paramref name="stepCount"/>.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>An integer range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static int[] CreateRangeWithStepCount(int from, int stepCount)
    {
      return CreateRangeWithStepCountAndStepSize(from, stepCount, 1);
    }
    /// <summary>
    /// <para>Creates an integer range which evenly subdivides the range
    /// between <paramref name="to"/> and <paramref name="from"/> into
    /// <paramref name="stepCount"/> + 1 parts.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>An integer range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static double[] CreateRangeWithStepCount(int from, int to, int stepCount)
    {
      // The ints are widened to double, since an even split of an int span can give fractions.
      // Example: 0..3 with 2 steps gives 0, 1.5, 3.
      return ((double)from).ArrayTo(to, stepCount);
    }
    /// <summary>
    /// <para>Creates an integer range which gradually moves by an amount
    /// equal to <paramref name="stepSize"/> after every step.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <param name="stepSize">Size of each step to take.</param>
    /// <returns>An integer range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static int[] CreateRangeWithStepCountAndStepSize(int from, int stepCount, int stepSize)
    {
      int[] array = new int[stepCount + 1];

      array[0] = from;
      for (int i = 1; i <= stepCount; i++)
      {
        array[i] = from + (i * stepSize);
      }

      return array;
    }

    /// <summary>
    /// <para>Converts an array of 'from' integer values and an array of
    /// 'to' integer values into a jagged array of integer ranges. This
    /// overload assumes a step size of +/- 1 for all ranges.</para>
    /// <para>The generated ranges are <b>inclusive</b> of both extremes.</para>
    /// </summary>
    /// <param name="from">Array of start values.</param>
    /// <param name="to">Array of end values.</param>
    /// <returns>A jagged array of step size +/- 1 integer ranges.</returns>
    public static int[][] CreateRanges(int[] from, int[] to)
    {
      return CreateRangesWithStepSize(from, to, new[] { 1 });
    }
    /// <summary>
    /// <para>Converts an array of 'from' values to an array of 'to' values
    /// into a jagged array of ranges where each range steps by an amount
    /// equal to or greater than the corresponding value in
    /// <paramref name="stepSize"/>.</para>
    /// <para>The generated ranges are not inclusive of the 'to' values,
    /// but are inclusive of the 'from' values.</para>
    /// </summary>
    /// <param name="from">Array of 'from' values.</param>
    /// <param name="to">Array of 'to' values.</param>
    /// <param name="stepSize">Array of 'step' sizes.</param>
    /// <returns>A jagged array of <paramref name="from"/>x<paramref name="to"/> ranges.</returns>
    public static int[][] CreateRangesWithStepSize(int[] from, int[] to, int[] stepSize)
    {
      int numRanges = Maths.Max(from.Length, to.Length, stepSize.Length);
      var ranges = new List<int[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, to.Length - 1);
        int c = Math.Min(i, stepSize.Length - 1);

        ranges.Add(CreateRangeWithStepSize(from[a], to[b], stepSize[c]));
      }

      return ranges.ToArray();
    }

    /// <summary>
    /// <para>Creates an array of integer ranges.</para>
    /// <para>The generated ranges all inclusively go from 0 to
    /// their corresponding <paramref name="stepCount"/>.</para>
    /// </summary>
    /// <param name="stepCount">Number of steps to take for all ranges.</param>
    /// <returns>An array of integer ranges.</returns>
    public static int[][] CreateRangesWithStepCount(int[] from, int[] stepCount)
    {
      return CreateRangesWithStepCountAndStepSize(from, stepCount, new[] { 1 });
    }
    /// <summary>
    /// <para>Creates an array of integer ranges.</para>
    /// <para>The generated ranges all inclusively subdivide the
    /// corresponding range between <paramref name="to"/> and
    /// <paramref name="from"/> by a corresponding amount in
    /// <paramref name="stepCount"/> + 1.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="to">End of each range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>An integer range jagged array.</returns>
    public static double[][] CreateRangesWithStepCount(int[] from, int[] to, int[] stepCount)
    {
      int numRanges = Maths.Max(from.Length, to.Length, stepCount.Length);
      var ranges = new List<double[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, to.Length - 1);
        int c = Math.Min(i, stepCount.Length - 1);

        ranges.Add(CreateRangeWithStepCount(from[a], to[b], stepCount[c]));
      }

      return ranges.ToArray();
    }
    /// <summary>
    /// <para>Creates an array of integer ranges where each range
    /// gradually moves by an amount equal to or greater than the
    /// corresponding values in <paramref name="stepSize"/>.</para>
    /// <para>The generated ranges all inclusively go from their
    /// corresponding <paramref name="from"/> values for a corresponding
    /// maximum of <paramref name="count"/> steps.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="count">Max number of steps in each range.</param>
    /// <param name="stepSize">Step size of each range.</param>
    /// <returns>An integer range jagged array.</returns>
    public static int[][] CreateRangesWithStepCountAndStepSize(int[] from, int[] count, int[] stepSize)
    {
      int numRanges = Maths.Max(from.Length, count.Length, stepSize.Length);
      var ranges = new List<int[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, count.Length - 1);
        int c = Math.Min(i, stepSize.Length - 1);

        ranges.Add(CreateRangeWithStepCountAndStepSize(from[a], count[b], stepSize[c]));
      }

      return ranges.ToArray();
    }

    #endregion

    #region Pure Big Integer range factories

    /// <summary>
    /// <para>Converts a 'from' BigInt value and a 'to' BigInt value
    /// into a BigInt range. This overload assumes a step size of +/- 1.</para>
    /// <para>The generated range <b>is inclusive</b> of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <returns>An integer range that has a step size of +/- 1.</returns>
    public static BigInteger[] CreateRange(BigInteger from, BigInteger to)
    {
      // [1,2,3,4,5]
      return CreateRangeWithStepSize(from, to, 1);
    }
    /// <summary>
    /// <para>Converts a 'from' BigInt value and a 'to' BigInt value
    /// into a BigInt range that takes steps of size <paramref name="stepSize"/>.</para>
    /// <para>The generated range <b>is inclusive</b> of 'from' but <b>is not inclusive</b>
    /// of 'to'.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <param name="stepSize">Minimum step size for the range.</param>
    /// <returns>A BigInt range that has a step size of <paramref name="stepSize"/>.</returns>
    public static BigInteger[] CreateRangeWithStepSize(BigInteger from, BigInteger to, BigInteger stepSize)
    {
      if (from < to)
      {
        stepSize = BigInteger.Abs(stepSize);
        to += 1;
      }
      else
      {
        stepSize = -BigInteger.Abs(stepSize);
        to -= 1;
      }

      return from.ArrayTo(to, stepSize);
    }

    /// <summary>
    /// <para>Creates a BigInt range which inclusively goes from 0 to <paramref name="stepCount"/>.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>A BigInt range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static BigInteger[] CreateRangeWithStepCount(BigInteger from, int stepCount)
    {
      return CreateRangeWithStepCountAndStepSize(from, stepCount, 1);
    }
    /// <summary>
    /// <para>Creates a BigInt range which evenly subdivides the range
    /// between <paramref name="to"/> and <paramref name="from"/> into
    /// <paramref name="stepCount"/> + 1 parts.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>A BigInt range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static BigInteger[] CreateRangeWithStepCount(BigInteger from, BigInteger to, int stepCount)
    {
      // BigInteger needs at least one step, because it divides by the count. Example: 0..10 with 4
      // steps gives 0, 2.5→Interpolate, …, 10.
      if (stepCount < 1)
        throw new ArgumentException("The step count needs to be at least 1.");

      if (stepCount == 1)
        return new[] { from, to };

      var array = new BigInteger[stepCount + 1];
      array[0] = from;
      // The ends are set directly so they stay exact. Only the inner points go through Interpolate
      // with a double fraction.
      array[stepCount] = to;

      for (int i = 1; i < stepCount; i++)
      {
        array[i] = from.Interpolate(to, ((double)i) / stepCount);
      }

      return array;
    }
    /// <summary>
    /// <para>Creates a BigInt range which gradually moves by an amount
    /// equal to <paramref name="stepSize"/> after every step.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <param name="stepSize">Size of each step to take.</param>
    /// <returns>A BigInt range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static BigInteger[] CreateRangeWithStepCountAndStepSize(BigInteger from, int stepCount, BigInteger stepSize)
    {
      var array = new BigInteger[stepCount + 1];

      array[0] = from;
      for (int i = 1; i <= stepCount; i++)
      {
        array[i] = from + (i * stepSize);
      }

      return array;
    }

    /// <summary>
    /// <para>Converts an array of 'from' BigInt values and an array of
    /// 'to' BigInt values into a jagged array of BigInt ranges. This
    /// overload assumes a step size of +/- 1 for all ranges.</para>
    /// <para>The generated ranges are <b>inclusive</b> of both extremes.</para>
    /// </summary>
    /// <param name="from">Array of start values.</param>
    /// <param name="to">Array of end values.</param>
    /// <returns>A jagged array of step size +/- 1 BigInt ranges.</returns>
    public static BigInteger[][] CreateRanges(BigInteger[] from, BigInteger[] to)
    {
      return CreateRangesWithStepSize(from, to, new[] { (BigInteger)1 });
    }
    /// <summary>
    /// <para>Converts an array of 'from' values to an array of 'to' values
    /// into a jagged array of ranges where each range steps by an amount
    /// equal to or greater than the corresponding value in
    /// <paramref name="stepSize"/>.</para>
    /// <para>The generated ranges are not inclusive of the 'to' values,
    /// but are inclusive of the 'from' values.</para>
    /// </summary>
    /// <param name="from">Array of 'from' values.</param>
    /// <param name="to">Array of 'to' values.</param>
    /// <param name="stepSize">Array of 'step' sizes.</param>
    /// <returns>A jagged array of <paramref name="from"/>x<paramref name="to"/> ranges.</returns>
    public static BigInteger[][] CreateRangesWithStepSize(BigInteger[] from, BigInteger[] to, BigInteger[] stepSize)
    {
      int numRanges = Maths.Max(from.Length, to.Length, stepSize.Length);
      var ranges = new List<BigInteger[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, to.Length - 1);
        int c = Math.Min(i, stepSize.Length - 1);

        ranges.Add(CreateRangeWithStepSize(from[a], to[b], stepSize[c]));
      }

      return ranges.ToArray();
    }

    /// <summary>
    /// <para>Creates an array of BigInt ranges.</para>
    /// <para>The generated ranges all inclusively go from their
    /// corresponding <paramref name="from"/> value for a corresponding
    /// <paramref name="stepCount"/> steps of size 1.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>A BigInt range jagged array.</returns>
    public static BigInteger[][] CreateRangesWithStepCount(BigInteger[] from, int[] stepCount)
    {
      return CreateRangesWithStepCountAndStepSize(from, stepCount, new[] { (BigInteger)1 });
    }
    /// <summary>
    /// <para>Creates an array of BigInt ranges.</para>
    /// <para>The generated ranges all inclusively subdivide the
    /// corresponding range between <paramref name="to"/> and
    /// <paramref name="from"/> by a corresponding amount in
    /// <paramref name="stepCount"/> + 1.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="to">End of each range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>An integer range jagged array.</returns>
    public static BigInteger[][] CreateRangesWithStepCount(BigInteger[] from, BigInteger[] to, int[] stepCount)
    {
      int numRanges = Maths.Max(from.Length, to.Length, stepCount.Length);
      var ranges = new List<BigInteger[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, to.Length - 1);
        int c = Math.Min(i, stepCount.Length - 1);

        ranges.Add(CreateRangeWithStepCount(from[a], to[b], stepCount[c]));
      }

      return ranges.ToArray();
    }
    /// <summary>
    /// <para>Creates an array of BigInt ranges where each range
    /// gradually moves by an amount equal to or greater than the
    /// corresponding values in <paramref name="stepSize"/>.</para>
    /// <para>The generated ranges all inclusively go from their
    /// corresponding <paramref name="from"/> values for a corresponding
    /// maximum of <paramref name="count"/> steps.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="count">Max number of steps in each range.</param>
    /// <param name="stepSize">Step size of each range.</param>
    /// <returns>An integer range jagged array.</returns>
    public static BigInteger[][] CreateRangesWithStepCountAndStepSize(BigInteger[] from, int[] count, BigInteger[] stepSize)
    {
      int numRanges = Maths.Max(from.Length, count.Length, stepSize.Length);
      var ranges = new List<BigInteger[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, count.Length - 1);
        int c = Math.Min(i, stepSize.Length - 1);

        ranges.Add(CreateRangeWithStepCountAndStepSize(from[a], count[b], stepSize[c]));
      }

      return ranges.ToArray();
    }
    #endregion

    #region Decimal range factories

    /// <summary>
    /// <para>Converts a 'from' double value and a 'to' double value
    /// into a double range. This overload assumes a step size of +/- 1.</para>
    /// <para>The generated range <b>is inclusive</b> of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <returns>A double range that has a step size of +/- 1.</returns>
    public static double[] CreateRange(double from, double to)
    {
      // [1.0, 2.0, 3.0, 4.0, 5.0]
      return CreateRangeWithStepSize(from, to, 1);
    }
    /// <summary>
    /// <para>Converts a 'from' double value and a 'to' double value
    /// into a double range that takes steps of size <paramref name="stepSize"/>.</para>
    /// <para>The generated range <b>is inclusive</b> of 'from' but <b>is not inclusive</b>
    /// of 'to'.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <param name="stepSize">Minimum step size for the range.</param>
    /// <returns>A double range that has a step size of <paramref name="stepSize"/>.</returns>
    public static double[] CreateRangeWithStepSize(double from, double to, double stepSize)
    {
      // With equal doubles this takes the else branch, and the Prev-adjusted end still includes
      // from.
      if (from < to)
      {
        stepSize = Math.Abs(stepSize);
        // The end is nudged a few ULPs outward so it stays included despite rounding. Example:
        // 0..1 step 0.1 may sum to 0.9999999999 and still keep the last point.
        to = to.Next(8);
      }
      else
      {
        stepSize = -Math.Abs(stepSize);
        to = to.Prev(8);
      }

      return from.ArrayTo(to, stepSize);
    }

    /// <summary>
    /// <para>Creates a double range which inclusively goes from 0 to <paramref name="stepCount"/>.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>A double range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static double[] CreateRangeWithStepCount(double from, int stepCount)
    {
      return CreateRangeWithStepCountAndStepSize(from, stepCount, 1);
    }
    /// <summary>
    /// <para>Creates a double range which evenly subdivides the range
    /// between <paramref name="to"/> and <paramref name="from"/> into
    /// <paramref name="stepCount"/> + 1 parts.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>A double range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static double[] CreateRangeWithStepCount(double from, double to, int stepCount)
    {
      return from.ArrayTo(to, stepCount);
    }
    /// <summary>
    /// <para>Creates a double range which gradually moves by an amount
    /// equal to <paramref name="stepSize"/> after every step.</para>
    /// <para>The generated range is always inclusive of both extremes.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <param name="stepSize">Size of each step to take.</param>
    /// <returns>A double range that always consists of <paramref name="stepCount"/> + 1 values.</returns>
    public static double[] CreateRangeWithStepCountAndStepSize(double from, int stepCount, double stepSize)
    {
      double[] array = new double[stepCount + 1];

      array[0] = from;
      for (int i = 1; i <= stepCount; i++)
      {
        array[i] = from + (i * stepSize);
      }

      return array;
    }

    /// <summary>
    /// <para>Creates a double range which evenly subdivides the range
    /// between <paramref name="to"/> and <paramref name="from"/> into
    /// approximately <paramref name="approximateStepSize"/> parts.</para>
    /// <para>The generated range is always inclusive of both extremes,
    /// no matter what the step count is.</para>
    /// </summary>
    /// <param name="from">Start of the range.</param>
    /// <param name="to">End of the range</param>
    /// <param name="approximateStepSize">Approximate step size.</param>
    /// <returns>A double range that always consists of <paramref name="approximateStepSize"/> + 1 values.</returns>
    public static double[] CreateRangeWithApproximateStepSize(double from, double to, double approximateStepSize)
    {
      // A zero step would divide by zero when computing the count.
      if (approximateStepSize == 0.0)
        throw new ArgumentException("approximateStepSize may not be zero.");
      if (from == to)
        return new[] { from };

      double range = Math.Abs(to - from);

      // Truncation gives a count whose steps are at least the requested size. The count plus one
      // gives steps at most that size, and the closer of the two is chosen below. Example: span
      // 10, approx 3 gives 3 steps of 3.33 against 4 steps of 2.5, so 3 steps.
      int stepCountA = (int)(range / Math.Abs(approximateStepSize));
      int stepCountB = stepCountA + 1;

      // A span shorter than the step would give 0 steps. It is raised to 1 so both ends are still
      // returned.
      if (stepCountA == 0) stepCountA = 1;

      double stepSizeA = range / stepCountA;
      double stepSizeB = range / stepCountB;

      double stepSize = Math.Abs(approximateStepSize);

      // Use the step size that is closest
      // to the approximate step size.
      if (Math.Abs(stepSize - stepSizeA) < Math.Abs(stepSize - stepSizeB))
        return CreateRangeWithStepCount(from, to, stepCountA);

      return CreateRangeWithStepCount(from, to, stepCountB);
    }

    /// <summary>
    /// <para>Converts an array of 'from' double values and an array of
    /// 'to' double values into a jagged array of double ranges. This
    /// overload assumes a step size of +/- 1 for all ranges.</para>
    /// <para>The generated ranges are <b>inclusive</b> of both extremes.</para>
    /// </summary>
    /// <param name="from">Array of start values.</param>
    /// <param name="to">Array of end values.</param>
    /// <returns>A jagged array of step size +/- 1 double ranges.</returns>
    public static double[][] CreateRanges(double[] from, double[] to)
    {
      return CreateRangesWithStepSize(from, to, new[] { 1.0 });
    }
    /// <summary>
    /// <para>Converts an array of 'from' values to an array of 'to' values
    /// into a jagged array of ranges where each range steps by an amount
    /// equal to or greater than the corresponding value in
    /// <paramref name="stepSize"/>.</para>
    /// </summary>
    /// <param name="from">Array of 'from' values.</param>
    /// <param name="to">Array of 'to' values.</param>
    /// <param name="stepSize">Array of 'step' sizes.</param>
    /// <returns>A jagged array of <paramref name="from"/>x<paramref name="to"/> ranges.</returns>
    public static double[][] CreateRangesWithStepSize(double[] from, double[] to, double[] stepSize)
    {
      int numRanges = Maths.Max(from.Length, to.Length, stepSize.Length);
      var ranges = new List<double[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, to.Length - 1);
        int c = Math.Min(i, stepSize.Length - 1);

        ranges.Add(CreateRangeWithStepSize(from[a], to[b], stepSize[c]));
      }

      return ranges.ToArray();
    }

    /// <summary>
    /// <para>Creates an array of double ranges.</para>
    /// <para>The generated ranges all inclusively go from their
    /// corresponding <paramref name="from"/> value for a corresponding
    /// <paramref name="stepCount"/> steps of size 1.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>A double range jagged array.</returns>
    public static double[][] CreateRangesWithStepCount(double[] from, int[] stepCount)
    {
      return CreateRangesWithStepCountAndStepSize(from, stepCount, new[] { 1.0 });
    }
    /// <summary>
    /// <para>Creates an array of double ranges.</para>
    /// <para>The generated ranges all inclusively subdivide the
    /// corresponding range between <paramref name="to"/> and
    /// <paramref name="from"/> by a corresponding amount in
    /// <paramref name="stepCount"/> + 1.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="to">End of each range.</param>
    /// <param name="stepCount">Number of steps to take.</param>
    /// <returns>An double range jagged array.</returns>
    public static double[][] CreateRangesWithStepCount(double[] from, double[] to, int[] stepCount)
    {
      int numRanges = Maths.Max(from.Length, to.Length, stepCount.Length);
      var ranges = new List<double[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, to.Length - 1);
        int c = Math.Min(i, stepCount.Length - 1);

        ranges.Add(CreateRangeWithStepCount(from[a], to[b], stepCount[c]));
      }

      return ranges.ToArray();
    }
    /// <summary>
    /// <para>Creates an array of double ranges where each range
    /// gradually moves by an amount equal to or greater than the
    /// corresponding values in <paramref name="stepSize"/>.</para>
    /// <para>The generated ranges all inclusively go from their
    /// corresponding <paramref name="from"/> values for a corresponding
    /// maximum of <paramref name="count"/> steps.</para>
    /// </summary>
    /// <param name="from">Start of each range.</param>
    /// <param name="count">Max number of steps in each range.</param>
    /// <param name="stepSize">Step size of each range.</param>
    /// <returns>An double range jagged array.</returns>
    public static double[][] CreateRangesWithStepCountAndStepSize(double[] from, int[] count, double[] stepSize)
    {
      int numRanges = Maths.Max(from.Length, count.Length, stepSize.Length);
      var ranges = new List<double[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, count.Length - 1);
        int c = Math.Min(i, stepSize.Length - 1);

        ranges.Add(CreateRangeWithStepCountAndStepSize(from[a], count[b], stepSize[c]));
      }

      return ranges.ToArray();
    }

    /// <summary>
    /// <para>Creates an array of double ranges where each range roughly
    /// subdivides the range between the corresponing upper and lower
    /// values in <paramref name="from"/> and <paramref name="to"/> and
    /// takes steps of approximately the corresponding
    /// <paramref name="approximateStepSize"/>.</para>
    /// <para>Each produced range is inclusive of both extremes.</para>
    /// </summary>
    /// <param name="from">Low ends of ranges as an array.</param>
    /// <param name="to">High end of ranges as an array.</param>
    /// <param name="approximateStepSize">Approximate step sizes of ranges as an array.</param>
    /// <returns>A double range jagged array.</returns>
    public static double[][] CreateRangesWithApproximateStepSize(double[] from, double[] to, double[] approximateStepSize)
    {
      int numRanges = Maths.Max(from.Length, to.Length, approximateStepSize.Length);
      var ranges = new List<double[]>(numRanges);

      for (int i = 0; i < numRanges; i++)
      {
        int a = Math.Min(i, from.Length - 1);
        int b = Math.Min(i, to.Length - 1);
        int c = Math.Min(i, approximateStepSize.Length - 1);

        ranges.Add(CreateRangeWithApproximateStepSize(from[a], to[b], approximateStepSize[c]));
      }

      return ranges.ToArray();
    }

    #endregion

    #region Shared range construction functions

    /// <summary>
    /// Checks if the object <paramref name="x"/> is an array. If <paramref name="x"/>
    /// is not an array, this function returns the object as a single-item array.
    /// </summary>
    /// <param name="x">Object to analyse.</param>
    /// <returns>
    /// An array containing <paramref name="x"/>, or <paramref name="x"/> if
    /// it's an array or null.
    /// </returns>
    internal static object NullOrNonArrayToArray(object x)
    {
      // A null (absent step) passes through, so callers can still tell the value was omitted.
      if (x == null)
        return x;

      if (x is Array)
        return x;

      if (x is int)
      {
        var i = (int)x;
        return new[] { i };
      }
      if (x is double)
      {
        var d = (double)x;
        return new[] { d };
      }

      // Only int, double and arrays reach this from the parser. Any other type is rejected.
      throw new InvalidOperationException();
    }
    /// <summary>
    /// Checks if the provided object <paramref name="x"/> is an array or scalar
    /// containing decimals.
    /// </summary>
    /// <param name="x">Object to analyse.</param>
    /// <returns>True if <paramref name="x"/> is a scalar or array of doubles.</returns>
    internal static bool IsCollectionOfDecimals(object x)
    {
      if (x is int)
        return false;
      if (x is double)
        return true;

      var arr = x as Array;
      if (arr != null)
      {
        // Will only work on collections of simple primitives.
        return IsCollectionOfDecimals(arr.GetValue(0));
      }

      return false;
    }
    /// <summary>
    /// Converts a scalar, array of integers, or array of decimals
    /// into an array of decimals for all non-decimal arrays.
    /// </summary>
    /// <param name="x">Object to analyse.</param>
    /// <returns>Scalar or array of decimals.</returns>
    internal static object CollectionToDoubles(object x)
    {
      if (x is int)
      {
        int i = (int)x;
        return (double)i;
      }
      if (x is double)
      {
        return (double)x;
      }
      if (x is int[])
        return ((int[])x).Convert(y => (double)y);
      if (x is double[])
        return (double[])x;

      return null;
    }

    #endregion

    #endregion

    #endregion
  }
}
