using System;
using System.Linq;
using System.Numerics;
using System.Collections.Generic;
using Grasshopper2.Parsing;
using Grasshopper2.Expressions;

#pragma warning disable IDE0059
#pragma warning disable IDE0060

namespace Grasshopper2.Data
{
  /// <summary>
  /// Path mapping defines how to (re)map paths and items. An <see cref="ITree"/>
  /// can be processed using a <see cref="PathMap"/>, which allows for its set of
  /// <see cref="Path"/> values to be changed in a consistent way.
  /// </summary>
  public sealed class PathMap
  {
    /// <summary>
    /// Negative sentinels mark non-constant pattern elements, so any value of zero or more in a
    /// constants array is a literal path index. Accessors test "constant &gt;= 0" for that reason.
    /// </summary>
    internal const int WildExpression = -1;
    internal const int WildSingular = -2;
    internal const int WildPlural = -3;

    /// <summary>
    /// Input side of the rule. _itemIn stays empty when the notation has no item part, and
    /// HasItemIn keys off that emptiness.
    /// </summary>
    private readonly string _itemIn;
    private readonly int _itemInConstant;
    /// <summary>
    /// Parallel arrays: _pathIn[i] holds the element text and _pathInConstants[i] holds either its
    /// literal value or one of the wildcard sentinels.
    /// </summary>
    private readonly string[] _pathIn;
    private readonly int[] _pathInConstants;

    private readonly string _itemOut;
    private readonly Expression _itemOutExpression;
    /// <summary>
    /// Output arrays are parallel as well. _pathOutExpression[i] is null for '?' and '*', a
    /// constant expression for integers, and a parsed expression otherwise.
    /// </summary>
    private readonly string[] _pathOut;
    private readonly int[] _pathOutConstants;
    private readonly Expression[] _pathOutExpression;

    /// <summary>
    /// Parses one rule such as "{a;*}[i] -&gt; {*;a+1}[i]". Parsing stops at the first failure, and
    /// the error is returned with its source span. On success every parallel array has one entry
    /// per path element.
    /// </summary>
    public static Result<PathMap> TryParse(string notation)
    {
      string itemIn = string.Empty;
      int itemInConstant = WildExpression;
      List<string> pathIn = new List<string>();
      List<int> pathInConstant = new List<int>();

      string itemOut = string.Empty;
      Expression itemOutExpression = null;
      List<string> pathOut = new List<string>();
      List<int> pathOutConstant = new List<int>();
      List<Expression> pathOutExpressions = new List<Expression>();

      // Parse the notation into views, performing basic structure tests along the way.
      Result<PathMap> result = HarvestViews(notation,
        out bool cascade,
        out Fragments[]? inElements,
        out Fragments? inItem,
        out Fragments[]? outElements,
        out Fragments? outItem);

      if (!result.Success)
        return result;

      // Interpret the 'input' views into individual input elements.
      if (!(inItem is null))
      {
        result = InterpretInItem(inItem, out itemIn, out itemInConstant);
        if (!result.Success)
          return result;
      }

      // Interpret the 'output' views into individual output elements.
      if (!(outItem is null))
      {
        result = InterpretOutItem(outItem, out itemOut, out itemOutExpression);
        if (!result.Success)
          return result;
      }

      // Paths must have at least one element.
      if (inElements!.Length == 0 || outElements!.Length == 0)
        return Result<PathMap>.Fail("Path mapping notation require at least one value inside curly braces.", notation);

      // Interpret the 'input' views into individual input elements.
      foreach (Fragments inElement in inElements!)
      {
        result = InterpretInPathElement(inElement, pathIn, pathInConstant);
        if (!result.Success)
          return result;
      }

      // Interpret the 'output' views into individual output elements.
      foreach (Fragments outElement in outElements!)
      {
        result = InterpretOutPathElement(outElement, pathOut, pathOutConstant, pathOutExpressions);
        if (!result.Success)
          return result;
      }

      // Create the remapper object.
      PathMap map = new PathMap(cascade, pathIn.ToArray(), pathInConstant.ToArray(),
        itemIn, itemInConstant,
        pathOut.ToArray(), pathOutConstant.ToArray(), pathOutExpressions.ToArray(),
        itemOut, itemOutExpression);
      return Result<PathMap>.Succeed(map, notation);
    }
    /// <summary>
    /// Splits the notation into an optional cascade prefix, an input pattern and an output pattern.
    /// The out values stay null unless the result succeeds.
    /// </summary>
    private static Result<PathMap> HarvestViews(string notation,
      out bool cascade,
      out Fragments[]? inElements,
      out Fragments? inItem,
      out Fragments[]? outElements,
      out Fragments? outItem)
    {
      cascade = false;
      inElements = null;
      inItem = null;
      outElements = null;
      outItem = null;

      Fragments source = Fragments.Create(notation, Fragmentation.Default).Reduced;
      IResult sourceResult = source.Validate();
      if (!sourceResult.Success)
        return sourceResult.WithValue<PathMap>(null);

      Fragment[] fragments = source.Body;
      if (fragments.Length == 0)
        return Result<PathMap>.Fail("Path mapping notation may not be empty.", notation);

      Fragments remaining = source;

      // Test for cascade/chain/continue symbol.
      if (fragments[0] is SymbolFragment plus && plus.Symbol == '+')
      {
        cascade = true;
        remaining = source.After(plus);
      }
      else if (fragments[0] is WordFragment word)
      {
        if (!word.Is("chain", "cascade", "continue"))
          return Result<PathMap>.Fail("Unrecognised instruction at start of mapping notation.", notation, word.Start, word.After);

        cascade = true;
        remaining = source.After(word);
      }

      // Find the arrow.
      Fragment[] arrows = remaining.Find(f => f is SymbolFragment s && (s.Symbol == '→' || s.Symbol == '>'));
      if (arrows.Length == 0)
        return Result<PathMap>.Fail("Before and after patterns in mapping notation must be separated by an arrow.", notation, remaining.Head.Start, remaining.Tail.Start);

      Fragment arrow = arrows[0];
      Fragments front = remaining.Before(arrow);
      Fragments back = remaining.After(arrow);

      // Test if there is a dash immediately in front of the arrow.
      Fragment[] frontFragments = front.Body;
      // A '-' directly touching the arrow is treated as part of a "->" arrow and is removed. A
      // dash separated from the arrow by space stays in the input side and will fail later
      // interpretation.
      if (frontFragments.Length > 0 && frontFragments[frontFragments.Length - 1] is SymbolFragment symbol && symbol.Symbol == '-' && symbol.IsAdjacentTo(arrow))
        front = front.Before(symbol);

      // Interpret the front and back as valid path patterns
      Result<(Fragments[], Fragments)> inputPattern = Interpret.PathPattern(front);
      if (!inputPattern.Success)
        return inputPattern.WithValue<PathMap>(null);

      Result<(Fragments[], Fragments)> outputPattern = Interpret.PathPattern(back);
      if (!outputPattern.Success)
        return outputPattern.WithValue<PathMap>(null);

      inElements = inputPattern.Value.Item1;
      inItem = inputPattern.Value.Item2;
      outElements = outputPattern.Value.Item1;
      outItem = outputPattern.Value.Item2;

      // The value is null on purpose. Only the success flag matters to TryParse, which builds the
      // map itself.
      return Result<PathMap>.Succeed(null!, notation, 0, notation.Length);
    }
    /// <summary>
    /// Input elements may be a non-negative integer, '?', '*' or a variable name. General
    /// expressions are not allowed here because input elements must be matchable, so anything else
    /// fails.
    /// </summary>
    private static Result<PathMap> InterpretInPathElement(Fragments view,
      List<string> inPathElements,
      List<int> inPathIntegers)
    {
      // Whole returns true both for a valid integer and for an integer that is out of range. The
      // failure must be checked before the value is used.
      if (Whole(view, out int value, out var failure))
      {
        if (!(failure is null))
          return failure;

        inPathElements.Add(view.Content());
        inPathIntegers.Add(value);
        return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
      }

      string content = view.Content();
      if (string.IsNullOrWhiteSpace(content))
        return Result<PathMap>.Fail("Empty path elements are not allowed.", view.Source, view.Head.Start, view.Tail.Start);

      switch (content)
      {
        case "?": // Single wildcard.
          inPathElements.Add(content);
          inPathIntegers.Add(WildSingular);
          return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);

        case "*": // Multi wildcard.
          inPathElements.Add(content);
          inPathIntegers.Add(WildPlural);
          return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);

        default: // Not a special wildcard.
          if (!Prose.IsVariableName(content, out string? error))
            return Result<PathMap>.Fail(error!, view.Source, view.Head.Start, view.Tail.Start);

          break;
      }

      inPathElements.Add(content);
      inPathIntegers.Add(WildExpression);
      return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
    }
    /// <summary>
    /// Output elements may also be arbitrary expressions. An integer becomes a constant expression
    /// so that the element arrays stay aligned index for index.
    /// </summary>
    private static Result<PathMap> InterpretOutPathElement(Fragments view,
      List<string> outPathElements,
      List<int> outPathIntegers,
      List<Expression> outPathExpressions)
    {
      if (Whole(view, out int value, out var failure))
      {
        if (!(failure is null))
          return failure;
        
        string content = view.Content();
        outPathElements.Add(content);
        outPathIntegers.Add(value);
        outPathExpressions.Add(Expression.Constant(content, value));
        return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
      }

      string text = view.Content();
      if (string.IsNullOrWhiteSpace(text))
        return Result<PathMap>.Fail("Path element may not be empty.", view.Source, view.Head.Start, view.Tail.Start);
      
      if (text == "?") // Single wildcard.
      {
        outPathElements.Add(text);
        outPathIntegers.Add(WildSingular);
        // Wildcards keep a null placeholder so that _pathOutExpression stays index-aligned with
        // _pathOutConstants.
        outPathExpressions.Add(null!);
        return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
      }

      if (text == "*") // Multi wildcard.
      {
        outPathElements.Add(text);
        outPathIntegers.Add(WildPlural);
        outPathExpressions.Add(null!);
        return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
      }

      Expression? expression = Expression.TryCreate(text, out string? error);
      if (expression is null)
        return Result<PathMap>.Fail(error!, view.Source, view.Head.Start, view.Tail.Start);

      outPathElements.Add(text);
      outPathIntegers.Add(WildExpression);
      outPathExpressions.Add(expression);

      return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
    }
    /// <summary>
    /// On the input item, '*' is folded into '?' (WildSingular), because an item position is always
    /// exactly one value. With WildSingular, Matches skips the item test.
    /// </summary>
    private static Result<PathMap> InterpretInItem(Fragments view,
      out string text,
      out int constant)
    {
      text = string.Empty;
      constant = WildExpression;

      if (Whole(view, out int value, out var failure))
      {
        if (!(failure is null))
          return failure;

        text = view.Content();
        constant = value;
        return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
      }

      string content = view.Content();
      if (string.IsNullOrWhiteSpace(content))
        return Result<PathMap>.Fail("Empty item elements are not allowed.", view.Source, view.Head.Start, view.Tail.Start);

      if (content == "?" || content == "*")
      {
        text = "?";
        constant = WildSingular;
        return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
      }

      if (!Prose.IsVariableName(content, out string? error))
        return Result<PathMap>.Fail(error!, view.Source, view.Head.Start, view.Tail.Start);

      text = content;
      constant = WildExpression;
      return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
    }
    /// <summary>
    /// The output item is always stored as an expression, even when it is a constant, so that Apply
    /// evaluates every kind of output item the same way.
    /// </summary>
    private static Result<PathMap> InterpretOutItem(Fragments view,
      out string text,
      out Expression expression)
    {
      text = string.Empty;
      expression = null!;

      if (Whole(view, out int value, out var failure))
      {
        if (!(failure is null))
          return failure;

        text = view.Content();
        expression = Expression.Constant(text, value);
        return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
      }

      text = view.Content();
      if (string.IsNullOrWhiteSpace(text))
        return Result<PathMap>.Fail("Item element may not be empty.", view.Source, view.Head.Start, view.Tail.Start);

      expression = Expression.TryCreate(text, out string? error)!;
      if (expression is null)
        return Result<PathMap>.Fail(error!, view.Source, view.Head.Start, view.Tail.Start);

      return Result<PathMap>.Succeed(null!, view.Source, view.Head.Start, view.Tail.Start);
    }

    /// <summary>
    /// Returns false only when the view is not an integer at all. A negative integer, or one above
    /// int.MaxValue, returns true together with a failure, so callers report that error instead of
    /// reinterpreting the text as a name or an expression.
    /// </summary>
    private static bool Whole(Fragments view, out int value, out Result<PathMap>? failure)
    {
      value = 0;
      failure = null;

      Result<BigInteger> result = Interpret.Integer(view);
      if (!result.Success)
        return false;

      if (result.Value < 0)
      {
        failure = Result<PathMap>.Fail("Negative integers may not appear in path mapping notation.", view.Source, view.Head.Start, view.Tail.Start);
        return true;
      }

      if (result.Value > int.MaxValue)
      {
        failure = Result<PathMap>.Fail("Path mapping indices must fit in a 32 bit integer.", view.Source, view.Head.Start, view.Tail.Start);
        return true;
      }

      value = (int)result.Value;
      return true;
    }

    private PathMap(bool cascade,
      string[] pathIn,
      int[] pathInConstants,
      string itemIn,
      int itemInConstant,
      string[] pathOut,
      int[] pathOutConstants,
      Expression[] pathOutExpressions,
      string itemOut,
      Expression itemOutExpression)
    {
      _itemIn = itemIn;
      _itemOut = itemOut;

      _itemInConstant = itemInConstant;
      _itemOutExpression = itemOutExpression;

      _pathIn = pathIn;
      _pathOut = pathOut;

      _pathInConstants = pathInConstants;
      _pathOutConstants = pathOutConstants;
      _pathOutExpression = pathOutExpressions;

      Cascade = cascade;

      // MinimumLength counts every element except '*'. A single '*' makes MaximumLength unbounded.
      // For example, {a;*;2} gives a minimum of 2 and a maximum of int.MaxValue, while {a;?;2}
      // gives 3 and 3.
      MinimumLength = 0;
      foreach (int constant in pathInConstants)
      {
        if (constant != WildPlural)
          MinimumLength++;
      }

      MaximumLength = MinimumLength;
      if (MinimumLength < pathInConstants.Length)
        MaximumLength = int.MaxValue;
    }

    /// <summary>
    /// Minimum length of a <see cref="Path"/> that this maping can match to.
    /// </summary>
    public int MinimumLength { get; }
    /// <summary>
    /// Maximum length of a <see cref="Path"/> that this mappins can match to.
    /// </summary>
    public int MaximumLength { get; }

    /// <summary>
    /// True if items and paths are passed along the list of mappings until no
    /// further mapping is possible, false if mappings are applied individually
    /// onto each tree step.
    /// </summary>
    public bool Cascade { get; }
    
    /// <summary>
    /// Input format is reconstructed from the input path elements and the
    /// optional input item.
    /// </summary>
    public string InputFormat
    {
      get
      {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append('{');
        for (int i = 0; i < _pathIn.Length; i++)
        {
          if (i > 0)
            builder.Append(';');
          builder.Append(_pathIn[i]);
        }
        builder.Append('}');

        if (HasItemIn)
        {
          builder.Append('[');
          builder.Append(_itemIn);
          builder.Append(']');
        }

        return builder.ToString();
      }
    }
    /// <summary>
    /// Output format is reconstructed from the output path elements and the
    /// optional output item.
    /// </summary>
    public string OutputFormat
    {
      get
      {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append('{');
        for (int i = 0; i < _pathOut.Length; i++)
        {
          if (i > 0)
            builder.Append(';');
          builder.Append(_pathOut[i]);
        }
        builder.Append('}');

        if (HasItemOut)
        {
          builder.Append('[');
          builder.Append(_itemOut);
          builder.Append(']');
        }

        return builder.ToString();
      }
    }
    /// <summary>
    /// Returns <see cref="InputFormat"/> -> <see cref="OutputFormat"/>.
    /// </summary>
    public override string ToString() => $"{InputFormat} -> {OutputFormat}";

    /// <summary>
    /// Number of elements in input path pattern. This is the total count,
    /// it will include variables as well as plural and singular wildcards.
    /// </summary>
    public int PathInCount => _pathIn.Length;
    /// <summary>
    /// Number of elements in output path pattern. This is the total count,
    /// it will include variables as well as plural and singular wildcards.
    /// </summary>
    public int PathOutCount => _pathOut.Length;
    
    /// <summary>
    /// Gets the identifer of the in item for operations such as replace.
    /// </summary>
    public string ItemInIdentifier()
    {
      return _itemIn;
    }
    /// <summary>
    /// Gets the constant of the in item, if it is constant.
    /// </summary>
    public bool ItemInConstant(out int constant)
    {
      constant = _itemInConstant;
      return constant >= 0;
    }
    /// <summary>
    /// If <see cref="HasItemOut"/> is true, this function should be used
    /// to retrieve the expression. Don't' call it otherwise.
    /// </summary>
    public string ItemOutExpression()
    {
      return _itemOut;
    }

    /// <summary>
    /// Gets the identifer of the given input path at the index for operations
    /// such as replace.
    /// </summary>
    public string PathInIdentifier(int index)
    {
      return _pathIn[index];
    }
    /// <summary>
    /// Gets the constant of the input path, if it is constant. Otherwise the
    /// value will be a negative number corresponding to wildcard or variables.
    /// </summary>
    public bool PathInConstant(int index, out int constant)
    {
      constant = _pathInConstants[index];
      return constant >= 0;
    }
    /// <summary>
    /// Gets the constant of the output path, if it is constant. Otherwise the
    /// value will be a negative number corresponding to wildcard or variables.
    /// </summary>
    public bool PathOutConstant(int index, out int constant)
    {
      constant = _pathOutConstants[index];
      return constant >= 0;
    }
    /// <summary>
    /// If the output path at the index is a variable, this function should be called to
    /// retrieve the variable expression. Only call it for variables!
    /// </summary>
    public string PathOutExpression(int index)
    {
      return _pathOut[index];
    }
    /// <summary>
    /// Checks if this path mapping notation has an in item.
    /// </summary>
    public bool HasItemIn => !string.IsNullOrWhiteSpace(_itemIn);
    /// <summary>
    /// Checks if this path mapping notation has an out item.
    /// </summary>
    public bool HasItemOut => !string.IsNullOrWhiteSpace(_itemOut);

    /// <summary>
    /// Checks if a <see cref="Path"/> matches this <see cref="PathMap"/> input path.
    /// </summary>
    public bool Matches(Path path) => Matches(path, out _, out _);
    
    /// <summary>
    /// Attempts to match a <see cref="Path"/> to this map's input with wildcard and
    /// variable information about the match.
    /// </summary>
    /// <param name="coverageIndices">
    /// This output array, which will have the same size as the number of elements
    /// in the input path tree, will contain entries indicating where input tree
    /// path elements occur. Use coverageLengths to determine the length of each
    /// element.
    /// </param>
    /// <param name="coverageLengths">
    /// This output array, which will have the same size as the number of elements
    /// in the input path tree, will constain lengths that indicate the number of
    /// path indices covered by a wildcard or single primitive.
    /// </param>
    private bool Matches(Path path, out int[] coverageIndices, out int[] coverageLengths)
    {
      coverageIndices = null!;
      coverageLengths = null!;

      // The cheap length bounds reject most paths before the recursive match runs.
      if (path.Length < MinimumLength || path.Length > MaximumLength)
        return false;

      coverageIndices = new int[_pathInConstants.Length];
      coverageLengths = new int[_pathInConstants.Length];
      return MatchRecursive(path, 0, 0, coverageIndices, coverageLengths);
    }

    /// <summary>
    /// Checks if a <see cref="Path"/>/<see cref="int"/> pair matches this
    /// <see cref="PathMap"/> input path and item.
    /// </summary>
    public bool Matches(Path path, int item) => Matches(path, item, out _, out _);

    /// <summary>
    /// Attempts to match a <see cref="Path"/> to this map's input with wildcard and
    /// variable information about the match.
    /// </summary>
    /// <param name="coverageIndices">
    /// This output array, which will have the same size as the number of elements
    /// in the input path tree, will contain entries indicating where input tree
    /// path elements occur. Use coverageLengths to determine the length of each
    /// element.
    /// </param>
    /// <param name="coverageLengths">
    /// This output array, which will have the same size as the number of elements
    /// in the input path tree, will constain lengths that indicate the number of
    /// path indices covered by a wildcard or single primitive.
    /// </param>
    private bool Matches(Path path, int item, out int[] coverageIndices, out int[] coverageLengths)
    {
      coverageIndices = null!;
      coverageLengths = null!;

      if (path.Length < MinimumLength || path.Length > MaximumLength)
        return false;

      // The item is checked only when the input item is a literal. Wildcard and variable items
      // accept any index.
      if (HasItemIn && _itemInConstant >= 0 && _itemInConstant != item)
        return false;

      coverageIndices = new int[_pathInConstants.Length];
      coverageLengths = new int[_pathInConstants.Length];
      return MatchRecursive(path, 0, 0, coverageIndices, coverageLengths);
    }

    /// <summary>
    /// Performs a recursive convergence test between this path mapping input pattern
    /// and a given input path.
    /// </summary>
    /// <param name="path">
    /// The path being compared against this path mapping input pattern.
    /// </param>
    /// <param name="pathIndex">
    /// The index of the element that should be compared against given path mapping
    /// input pattern. In the first loop, this should be zero.
    /// </param>
    /// <param name="patternIndex">
    /// The index in the input patter to compare the path to. In the first iteration,
    /// this parameter must have the value 0.
    /// </param>
    /// <param name="coverageIndices">
    /// Mutable array of entries indicating where input tree path elements occur.
    /// Set to zero by default.
    /// </param>
    /// <param name="coverageLengths">
    /// Mutable array of constian with lengths that indicate the number of
    /// path indices covered by a wildcard or single primitive. Set to zero by
    /// default.
    /// </param>
    private bool MatchRecursive(Path path,
      int pathIndex,
      int patternIndex,
      int[] coverageIndices,
      int[] coverageLengths)
    {
      // Backtracking matcher. Coverage entries are written only on the successful unwinding path,
      // so the arrays describe exactly one consistent assignment of path elements to pattern
      // elements.
      if (patternIndex == _pathInConstants.Length)
      {
        // Check if this attempt was successful.
        return pathIndex == path.Length;
      }

      if (_pathInConstants[patternIndex] == WildPlural)
      {
        // An '*' can match any number of elements. Loop through all possibilities.
        for (int i = path.Length - pathIndex; i >= 0; i--)
        {
          if (MatchRecursive(path, pathIndex + i, patternIndex + 1, coverageIndices, coverageLengths))
          {
            coverageIndices[patternIndex] = pathIndex;
            coverageLengths[patternIndex] = (i);
            return true;
          }
        }

        return false;
      }
      else
      {
        // '?', variables and numbers all match a single element.
        if (pathIndex < path.Length)
        {
          if (_pathInConstants[patternIndex] == WildSingular || _pathInConstants[patternIndex] == WildExpression || _pathInConstants[patternIndex] == path[pathIndex])
          {
            if (MatchRecursive(path, pathIndex + 1, patternIndex + 1, coverageIndices, coverageLengths))
            {
              coverageIndices[patternIndex] = pathIndex;
              coverageLengths[patternIndex] = 1;
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Apply the <see cref="PathMap"/> input pattern to a <see cref="Path"/>/<see cref="int"/>
    /// pair. In case of a match, <paramref name="pathOut"/>/<paramref name="itemOut"/> will receive
    /// the mapped output path and item, and true will be returned. If no match is possible, false
    /// is returned and <paramref name="pathOut"/>/<paramref name="itemOut"/> remains unchanged.
    /// In case of an error while executing variable expressions, false will be returned and
    /// the generated error will be stored in <paramref name="error"/> if not null.
    /// </summary>
    public bool Apply(Path path, int item, out Path pathOut, out int itemOut, out string? error)
    {
      error = null;
      pathOut = path;
      itemOut = -1;

      if (!Matches(path, item, out int[] indices, out int[] lengths))
      {
        error = "Path and item pair do not match the pattern.";
        return false;
      }

      try
      {
        List<int> indexOut = new List<int>();

        for (int i = 0; i < _pathOutConstants.Length; i++)
        {
          int targetConstant = _pathOutConstants[i];

          // Output wildcards copy the path elements covered by the input wildcard of the same kind
          // with the same ordinal: the k-th output '*' uses the k-th input '*'. If there is no
          // such input wildcard, nothing is emitted, and the output path gets shorter.
          if (_pathOutConstants[i] == WildPlural || _pathOutConstants[i] == WildSingular)
          {
            // Find out how many wildcards were there before this one of the same type.
            int wildIndex = FindCorrespondingWildcard(targetConstant, i);
            if (wildIndex != -1)
            {
              int pathIndex = indices[wildIndex];
              int pathLength = lengths[wildIndex];

              for (int n = 0; n < pathLength; n++)
                indexOut.Add(path[pathIndex + n]);
            }
          }
          else if (_pathOutConstants[i] == WildExpression)
          {
            // Expression elements are evaluated against the variable bindings of this match.
            // Evaluation errors are thrown and turned into the false return below.
            indexOut.Add(Map(_pathOutExpression[i], path, item, indices));
          }
          else
          {
            indexOut.Add(_pathOutConstants[i]);
          }
        }

        // Without an output item, itemOut stays -1. PathMappings treats a negative index as
        // "append" when it places the item.
        if (HasItemOut)
          itemOut = Map(_itemOutExpression, path, item, indices);

        pathOut = new Path(indexOut.ToArray());
        return true;
      }
      catch (Exception ex)
      {
        error = ex.Message;
        return false;
      }
    }

    /// <summary>
    /// Given an output path type, this function figures out at what path index an
    /// output wildcard occurs. This function is horribly inefficient but implements
    /// a method of mapping input to output wildcards.
    /// </summary>
    /// <param name="type">
    /// A wildcard type, either <see cref="WildSingular"/> or <see cref="WildPlural"/>.
    /// </param>
    /// <param name="outputPosition">
    /// The index in the output pattern.
    /// </param>
    private int FindCorrespondingWildcard(int type, int outputPosition)
    {
      int outputCount = 0;

      // How many wildcards were there before this one in the output path?
      for (int i = 0; i < outputPosition; i++)
      {
        if (_pathOutConstants[i] == type)
          outputCount++;
      }

      // Now iterate through the input path looking for a corresponding type.
      int inputType = 0;
      for (int i = 0; i < _pathInConstants.Length; i++)
      {
        if (_pathInConstants[i] == type)
        {
          if (inputType == outputCount)
            return i;

          inputType++;
        }
      }

      return -1;
    }

    /// <summary>
    /// Binds each free name in the expression to its matched value. The result must be a
    /// non-negative whole number that fits in an int. A double is accepted only when it is within
    /// 1e-8 of an integer, so 3.0000000001 maps to 3 while 3.5 throws.
    /// </summary>
    private int Map(Expression map, Path path, int item, int[] coverageIndices)
    {
      var resolver = Resolver.Empty;

      // Perform undeclared resolution.
      if (map.HasUndeclareds())
      {
        foreach (string name in map.Undeclareds)
        {
          int value = Resolve(name, path, item, coverageIndices);
          // Resolve returns -1 for names it does not know. Matched values are never negative, so
          // -1 cannot be confused with a real value.
          if (value < 0)
            throw new EvaluationException($"The '{name}' placeholder is not part of the input side of this mapping notation.");
          
          resolver = resolver.Append(name, value);
        }
      }
      
      object outcome = map.Evaluate(resolver);
      if (outcome is int i)
      {
        if (i < 0)
          throw new EvaluationException("Map expression may not yield negative integers.");

        return i;
      }
      else if (outcome is double d)
      {
        i = (int)Math.Round(d);
        if (Math.Abs(i - d) > 1e-8)
          throw new EvaluationException("Map expression may not yield decimal numbers.");
        if (i < 0)
          throw new EvaluationException("Map expression may not yield negative integers.");
        
        return i;
      }
      else if (outcome is BigInteger b)
      {
        if (b < BigInteger.Zero)
          throw new EvaluationException("Map expression may not yield negative integers.");
        if (b > int.MaxValue)
          throw new EvaluationException("Map expression may not yield integers exceeding the 32-bit range.");

        return (int)b;
      }

      string type = "null values";
      if (!(outcome is null))
        type = Types.Naming.Format(outcome.GetType(), Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

      throw new EvaluationException("Map expressions may not yield " + type + ".");
    }

    private int Resolve(string name, Path path, int item, int[] coverageIndices)
    {
      // The item name is checked before the path names, so when a name appears on both sides the
      // item binding wins. The comparison is ordinal, and case matters.
      if (HasItemIn && string.Equals(name, _itemIn, StringComparison.InvariantCulture))
        return item;

      for (int i = 0; i < _pathIn.Length; i++)
      {
        // The first variable element with this name supplies the value. If the same name appears
        // twice in the input, later occurrences are matched but their values are never read.
        if (_pathInConstants[i] == WildExpression && string.Equals(name, _pathIn[i], StringComparison.InvariantCulture))
        {
          // Path values will be retrieved from the input idices array.
          int index = coverageIndices[i];
          return path[index];
        }
      }

      return -1;
    }
  }
}
