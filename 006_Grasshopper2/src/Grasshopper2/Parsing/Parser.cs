namespace Grasshopper2.Parsing;

using Rhino;
using Rhino.Geometry;

using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using System.Numerics;
using System.Reflection;
using System.Text;
using Eto.Drawing;
using MathNet.Symbolics;
using Function = Grasshopper2.Types.Functions.Function;
using Plane = Rhino.Geometry.Plane;

/// <summary>
/// Provides parsing functions for text strings.
/// </summary>
public sealed class Parser
{
  private readonly static ArgumentSyntax[] _planeAxisSyntax =
  {
    ArgumentSyntax.Required ("plane origin", new string[] { "o", "origin", "centre", "center" } ),
    ArgumentSyntax.Optional ("plane x-axis", new string[] { "x" }),
    ArgumentSyntax.Optional ("plane y-axis", new string[] { "y" }),
    ArgumentSyntax.Optional ("plane z-axis", new string[] { "z", "n", "normal" } )
  };
  private readonly static ArgumentSyntax[] _planeEquationSyntax =
  {
    ArgumentSyntax.Required ("plane equation A", new string[] { "a" }),
    ArgumentSyntax.Required ("plane equation B", new string[] { "b" }),
    ArgumentSyntax.Required ("plane equation C", new string[] { "c" }),
    ArgumentSyntax.Required ("plane equation D", new string[] { "d" })
  };

  private readonly static string[] CtorInterval = new string[] { "int", "interval", "dom", "domain" };
  private readonly static string[] CtorPoint2 = new string[] { "p2", "uv", "point2"};
  private readonly static string[] CtorPoint3 = new string[] { "p", "p3", "pt", "point", "point3" };
  private readonly static string[] CtorVector3 = new string[] { "v", "v3", "vec", "vector", "vector3" };
  private readonly static string[] CtorPlane = new string[] { "pl", "plane" };
  private readonly static string[] CtorColour = new string[] { "col", "color", "colour", "RGB", "linRGB", "sRGB", "CMY", "CMYK", "HSL", "HSV", "HSP", "XYZ", "Yxy", "Lab" };
  private readonly static string[] CtorGradient = new string[] { "grad", "gradient" };
  private readonly static string[] CtorFunction = new string[] { "fn", "fx", "func", "function" };

  private readonly static HashSet<string> CtorNames = new HashSet<string> ();

  /// <summary>
  /// Gets a value indicating whether a specific constructor exists.
  /// </summary>
  internal static bool IsCtorDefined (string name)
  {
    if (string.IsNullOrWhiteSpace (name))
      return false;

    // The constructor name set is filled lazily under a lock, so concurrent first calls can't fill
    // it twice or read it half-filled. Names are compared lowercased.
    lock (CtorNames)
    {
      if (CtorNames.Count == 0)
      {
        foreach (var ctor in CtorInterval.Concat (CtorPoint2).Concat (CtorPoint3).Concat (CtorVector3).Concat (CtorPlane).Concat (CtorColour).Concat (CtorGradient).Concat (CtorFunction))
          CtorNames.Add (ctor.ToLowerInvariant ());
      }

      return CtorNames.Contains (name.ToLowerInvariant ());
    }
  }

  #region General Methods

  /// <summary>
  /// Initializes a new instance of the Parser class.
  /// </summary>
  public Parser (string underlying, bool considerTrailing = true, bool wipeComments = true) : this(underlying, 0, underlying.Length, considerTrailing, wipeComments)
  {
  }

  /// <summary>
  /// Initializes a new instance of the Parser class.
  /// </summary>
  public Parser (string underlying, int start, int length = int.MaxValue, bool considerTrailing = true, bool wipeComments = true)
  {
    if (string.IsNullOrEmpty (underlying))
    {
      Underlying = string.Empty;

      Start = 0;
      Length = 0;
      // An empty parser has Start 0 and Length 0. The Position setter clips this 1 back to 0.
      Position = 1;
    }
    else
    {
      // Comment removal happens before Underlying is stored, so every index reported in results
      // refers to the text with comments removed.
      if (wipeComments)
        underlying = Prose.RemoveCsComments (underlying);

      Underlying = underlying;
      // Start is clipped to the last valid index and Length to what remains. Position is clipped
      // separately to the full length, so a start past the end lands on the end.
      Start = start.Clip (0, underlying.Length - 1);
      Length = length.Clip (0, underlying.Length - Start);
      Position = start.Clip (0, underlying.Length);
    }

    AutoSkipWhitespace = true;
    ConsiderTrailing = considerTrailing;

    Comparison = StringComparison.InvariantCultureIgnoreCase;
  }

  /// <summary>
  /// Gets the index of the first character allowed to be read by this parser.
  /// </summary>
  public int Start { get; }

  /// <summary>
  /// Gets the number of valid characters in this parser.
  /// </summary>
  public int Length { get; }
  public int After => Start + Length;

  public int Position
  {
    get => _position;
    // Every assignment is clipped into [Start, After]. Advance and Retreat at the range ends never
    // go out of bounds, they just stay put.
    private set => _position = value.Clip (Start, After);
  }
  int _position;

  /// <summary>
  /// Gets the underlying string provided to this parser when it was constructed.
  /// </summary>
  public string Underlying { get; }

  /// <summary>
  /// Extract the uncompleted portion of this parser (from the Start to the After character
  /// indexes.)
  /// </summary>
  public string Text
  {
    get
    {
      if (Length <= 0)
        return string.Empty;

      if (Start == 0 && Length == Underlying.Length)
        return Underlying;

      return TextToEnd (Start);
    }
  }

  /// <summary>
  /// Extract the text from the Position to the After character index.
  /// </summary>
  public string TextToEnd () => TextToEnd (Position);

  /// <summary>
  /// Extract the text from a certain index to the After character index.
  /// </summary>
  public string TextToEnd (int index)
  {
    if (index < Start || index > After)
      throw new IndexOutOfRangeException ();

    if (index == After)
      return string.Empty;

    return Underlying.Substring (index, After - index);
  }

  /// <summary>
  /// Gets or sets a value indicating whether or not this parser
  /// skips leading whitespace before reading.
  /// </summary>
  public bool AutoSkipWhitespace { get; set; }

  /// <summary>
  /// Gets or sets whether any successful parse operation needs to end
  /// at the After character index. Put another way, if this is set to
  /// true, then the Parser cannot contain any trailing characters after
  /// parsing succeeds.
  /// </summary>
  public bool ConsiderTrailing { get; set; }

  /// <summary>
  /// Swap the state for the ConsiderTrailing operator, and restore its current state
  /// upon disposal.
  /// </summary>
  public IDisposable TrailingState (bool consider)
  {
    var state = new TrailingStateObject (this);
    ConsiderTrailing = consider;
    return state;
  }

  /// <summary>
  /// Construct a failure message based on a trailing violation.
  /// </summary>
  Result<T> TrailingFailure<T> () => Failure<T> (Position, AdvanceShortOfWhitespace (Position), "These trailing characters are not part of valid notation.");

  /// <summary>
  /// Gets a new object which records the current position and restores it upon disposal,
  /// unless it is told to forget.
  /// </summary>
  public PositionStateObject PositionState => new PositionStateObject (this);

  sealed class TrailingStateObject : IDisposable
  {
    readonly Parser _parser;
    readonly bool _consider;

    public TrailingStateObject (Parser parser)
    {
      _parser = parser;
      _consider = parser.ConsiderTrailing;
    }

    public void Dispose () => _parser.ConsiderTrailing = _consider;
  }

  /// <summary>
  /// Represent the position in a parser for a later restore and possible forget.
  /// </summary>
  public sealed class PositionStateObject : IDisposable
  {
    #region Fields
    readonly Parser _parser;
    bool _restore;
    #endregion

    #region Constructors
    public PositionStateObject (Parser parser)
    {
      _parser = parser;
      Position = parser.Position;
      _restore = true;
    }
    #endregion

    #region Properties
    public int Position { get; }
    #endregion

    #region Methods
    public void Forget () => _restore = false;
    public void Remember () => _restore = true;
    public void Dispose ()
    {
      if (_restore)
        _parser.Position = Position;
    }

    public Result<T> Return<T> (Result<T> givenResult)
    {
      if (!givenResult.Success)
        return givenResult;

      // A successful result is still turned into a failure when trailing text is not allowed and
      // non-blank characters remain. Forget is only called on real success, so Dispose rewinds on
      // every failure.
      if (_parser.ConsiderTrailing && !_parser.AtEndIgnoringWhitespace)
        return _parser.TrailingFailure<T> ();

      Forget ();
      return givenResult;
    }

    public Result<T> Return<T> (T successValue, int start = int.MinValue, int after = int.MaxValue)
    {
      // If we are allowed to, consider this a failed match if the parser is not completed.
      if (_parser.ConsiderTrailing && !_parser.AtEndIgnoringWhitespace)
        return _parser.TrailingFailure<T> ();

      // Clip the start and end range to within the start-end range covered by the parser.
      if (start < _parser.Start)
        start = Position;

      if (after > _parser.After)
        after = _parser.Position;

      Forget ();
      return _parser.Success (start, after, successValue);
    }
    #endregion
  }

  /// <summary>
  /// Gets or sets the string comparison used when matching characters and words.
  /// </summary>
  public StringComparison Comparison { get; set; }

  /// <summary>
  /// Temporarily change the comparison method and restore when the returned object is disposed.
  /// </summary>
  public IDisposable ComparisonState (StringComparison comparison)
  {
    var state = new ComparisonStateObject (this);
    Comparison = comparison;
    return state;
  }

  sealed class ComparisonStateObject : IDisposable
  {
    readonly Parser _context;
    readonly StringComparison _comparison;
    public ComparisonStateObject (Parser context)
    {
      _context = context;
      _comparison = context.Comparison;
    }
    public void Dispose () => _context.Comparison = _comparison;
  }

  /// <summary>
  /// Compare two characters using the current <see cref="Comparison"/>.
  /// </summary>
  bool CharacterEquals (char left, char right)
  {
    switch (Comparison)
    {
      case StringComparison.Ordinal:
        return left == right;

      case StringComparison.OrdinalIgnoreCase:
        // If both characters have the same case, ordinal equality is enough. Otherwise both are
        // lowered with the invariant culture.
        if (char.IsLower (left) == char.IsLower (right))
          return left == right;

        return char.ToLowerInvariant (left) == char.ToLowerInvariant (right);

      default:
        return string.Equals (left.ToString (), right.ToString (), Comparison);
    }
  }

  /// <summary>
  /// Retrieve a character at a specific index, or NUL ('\0') if the position
  /// is outside the range of this parser.
  /// </summary>
  public char this [int index]
  {
    get
    {
      // Reading outside [Start, After) yields '\0'. Lookahead such as this[Position + 1] never
      // throws, and '\0' fails every digit and letter test.
      if (index < Start || index >= After)
        return '\0';

      return Underlying [index];
    }
  }

  /// <summary>
  /// Gets a value indicating whether this parser has reached its end point or not.
  /// </summary>
  public bool AtEnd => Position >= After;

  /// <summary>
  /// Gets a value indicating whether this parser has reached its end point or not,
  /// ignoring inline whitespace.
  /// </summary>
  public bool AtEndIgnoringWhitespace
  {
    get
    {
      // Only inline whitespace is ignored here. A line break counts as remaining content.
      for (int i = Position; i < After; i++)
      {
        if (!IsInlineWhiteSpace (Underlying [i]))
          return false;
      }

      return true;
    }
  }

  /// <summary>
  /// Parser to string representation.
  /// </summary>
  public override string ToString ()
  {
    var builder = new System.Text.StringBuilder ();

    if (Start > 0)
      builder.Append ('…');

    for (int i = Start; i < After; i++)
    {
      // The caret marks are written on both sides of the character at Position. When Position
      // equals After, no mark appears.
      if (i == Position)
        builder.Append ('‸');

      builder.Append (Underlying [i]);

      if (i == Position)
        builder.Append ('‸');
    }

    if (After < Underlying.Length)
      builder.Append ('…');

    return builder.ToString ();
  }
  #endregion

  #region Static Methods
  /// <summary>
  /// Convenience method used by all parser functions to determine which characters
  /// are to be ignored when parsing as they don't encode extra meaning.
  /// </summary>
  public static bool IsWhiteSpace (char character) => char.IsWhiteSpace (character);

  /// <summary>
  /// All whitespace characters, but not line breaks.
  /// </summary>
  public static bool IsInlineWhiteSpace (char character) => char.IsWhiteSpace (character) && character != '\n' && character != '\r';

  public static bool IsLineBreak (char character) => character == '\n' || character == '\r';

  /// <summary>
  /// Convenience method used by all parser functions to determine which characters
  /// from an input string should be considered as content words.
  /// </summary>
  public static bool IsWordContentAlphabetic (char character) => char.IsLetter (character) || character == '_';

  public static bool IsWordContentAlphanumeric (char character) => char.IsLetterOrDigit (character) || character == '_';

  /// <summary>
  /// Get a value indicating whether or not a character is considered as a terminator of a word.
  /// </summary>
  public static bool IsWordTerminator (char character) => !char.IsLetterOrDigit (character) && character != '_';

  /// <summary>
  /// Aggregate multiple predicates as a single or function.
  /// </summary>
  /// <param name="filters">Predicates to be chained.</param>
  public static Func<char, bool> Chain (params Func<char, bool> [] filters) => new PredicateChain (filters).Filter;

  sealed class PredicateChain
  {
    readonly Func<char, bool> [] _predicates;
    public PredicateChain (Func<char, bool> [] links) => _predicates = links;
    public bool Filter (char c)
    {
      foreach (var item in _predicates)
      {
        if (item (c))
          return true;
      }

      return false;
    }
  }
  #endregion

  #region Private methods - shorthand for using Results<T>

  /// <summary>
  /// Get a successful parse Result for the range between a specific start index
  /// and the current Position index.
  /// </summary>
  Result<T> Success<T> (int from, T value) => Success (from, Position, value);
  /// <summary>
  /// Get a successful parse Result for the range between a specific start index
  /// and a specific end index.
  /// </summary>
  Result<T> Success<T> (int from, int to, T value) => Result<T>.Succeed (value, Underlying, from, to);

  /// <summary>
  /// Get a failure parse Result for the range between a specific start index
  /// and the current Position index.
  /// </summary>
  Result<T> Failure<T> (int from, string error) => Failure<T> (from, Position, error);
  /// <summary>
  /// Get a failure parse Result for the range between a specific start index
  /// and a specific end index.
  /// </summary>
  Result<T> Failure<T> (int from, int to, string error) => Result<T>.Fail (error, Underlying, from, to);

  /// <summary>
  /// The message names the target type through Naming.Format, singular and lowercase.
  /// </summary>
  Result<T> FailureConstructor<T> (Parser name) => Failure<T> (name.Start, name.After, $"Not a {Naming.Format<T> (Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)} constructor.");

  #endregion

  #region Methods - Position and character manipulation

  /// <summary>
  /// Increment the position by exactly one character in the underlying
  /// string and return the new charater value.
  /// </summary>
  public char Advance ()
  {
    Position++;
    return this [Position];
  }

  /// <summary>
  /// Decrement the position by exactly one character in the underlying
  /// string and return the new charater value.
  /// </summary>
  public char Retreat ()
  {
    Position--;
    return this [Position];
  }

  /// <summary>
  /// Increment the current position index until a specified character is found.
  /// <em>If this function returns successfully, the character will be the first
  /// one that </em><strong>is</strong><em> not consumed. In other words, if you
  /// want to consume the found character, you will need to perform another
  /// <see cref="Advance"/> operation at the return position.</em>
  /// </summary>
  /// <returns>Possibly a substring of this parser containing the characters
  /// encountered when traversing from the initial position to the character,
  /// exclusive of that character.</returns>
  public Result<Parser> AdvanceToCharacter (char character, bool omitTrailingWhitespace = true)
  {
    // Fails when already standing on the target, because the returned name would be empty.
    // ReadMethod relies on this to reject "(…)" with no name.
    if (this [Position] == character)
      return Failure<Parser> (Position, $"Parser already at character.");

    using var _ = PositionState;

    // Leading whitespace is skipped unless the target itself is whitespace, in which case skipping
    // would pass over it.
    if (AutoSkipWhitespace && !char.IsWhiteSpace (character))
      SkipWhitespace ();

    if (AtEnd)
      return Failure<Parser> (Position, "Character not found.");

    int start = Position;
    var accountant = new BlockAccountant ();

    // This is not super simple. We need to use a block accountant to pass any
    // brackets or quotes... Then look for the character.
    while (!AtEnd)
    {
      // The target only counts outside brackets and quotes, so "f(a(b))(" stops at the last '('
      // that sits at depth zero.
      if (this [Position] == character && !accountant.InAny)
      {
        int finish = Position;
        if (omitTrailingWhitespace && !char.IsWhiteSpace (character))
          finish = RetreatPastWhitespace (Position - 1) + 1;

        var result = new Parser (Underlying, start, finish - start, ConsiderTrailing);
        _.Forget ();
        return Success (start, Position, result);
      }

      accountant.Update (this);
      Position++;
    }

    return Failure<Parser> (start, "Character not found.");
  }

  /// <summary>
  /// Skip inline whitespace from the current Position forwards until the position
  /// is assiged to non-whitespace character. If line breaks should also be included
  /// in the skipping, set <paramref name="includeLineBreaks"/> to <c>true</c>.
  /// </summary>
  public bool SkipWhitespace (bool includeLineBreaks = false)
  {
    int start = Position;

    if (includeLineBreaks)
    {
      // Include all whitespace.
      while (Position < After && IsWhiteSpace (Underlying [Position]))
        Position++;
    }
    else
    {
      // Only white space that doesn't end the line.
      while (Position < After && IsInlineWhiteSpace (Underlying [Position]))
        Position++;
    }

    return Position > start;
  }

  /// <summary>
  /// Advance past whitespace, returning the index of either the next non-whitespace
  /// character, or the end index of this parser.
  /// </summary>
  public int AdvanceOverWhitespace (int index)
  {
    for (int i = index; i < After; i++)
    {
      if (!IsInlineWhiteSpace (this [i]))
        return Math.Max (i - 1, index);
    }

    return After;
  }

  /// <summary>
  /// Advance past whitespace, returning the index of either the next non-whitespace
  /// character, or the end index of this parser.
  /// </summary>
  public int AdvancePastWhitespace (int index)
  {
    for (int i = index; i < After; i++)
    {
      if (!IsInlineWhiteSpace (this [i]))
        return i;
    }

    return After;
  }

  /// <summary>
  /// Retreat until past all whitespace by beginning at a specific character index and
  /// returning the index of the first character preceeding that index which is
  /// not whitespace. If no non-whitespace characters are encountered, the returned
  /// index will be that of <see cref="Start" />.
  /// </summary>
  public int RetreatOverWhitespace (int index)
  {
    if (index >= After)
      index = After - 1;

    for (int i = index; i >= Start; i--)
    {
      if (!IsInlineWhiteSpace (this [i]))
        return Math.Min (i + 1, After);
    }

    return Start;
  }

  /// <summary>
  /// Retreat until past all whitespace by beginning at a specific character index and
  /// returning the index of the first character preceeding that index which is
  /// not whitespace. If no non-whitespace characters are encountered, the returned
  /// index will be that of <see cref="Start" />.
  /// </summary>
  public int RetreatPastWhitespace (int index)
  {
    if (index >= After)
    {
      // Starting at or past After, the character at After - 1 is checked first. If it isn't blank,
      // After is returned as the exclusive end. Otherwise the scan continues from that character.
      if (!IsInlineWhiteSpace (this [After - 1]))
        return After;

      index = After - 1;
    }

    for (int i = index; i >= Start; i--)
    {
      if (!IsInlineWhiteSpace (this [i]))
        return i;
    }

    return Start;
  }

  /// <summary>
  /// Advance until the first whitespace character is found.
  /// </summary>
  int AdvanceToWhitespace (int index)
  {
    for (int i = index; i < After; i++)
    {
      if (IsInlineWhiteSpace (this [i]))
        return i;
    }

    return After;
  }

  int AdvanceShortOfWhitespace (int index)
  {
    for (int i = index; i < After; i++)
    {
      // This looks at the next character, so the index returned is the last non-blank one before a
      // blank. Trailing-failure spans end on a character instead of on the blank.
      if (IsInlineWhiteSpace (this [i + 1]))
        return i;
    }

    return After;
  }

  /// <summary>
  /// Get the position of the first non-whitespace character, searching backwards
  /// from the end of the parser.
  /// </summary>
  public int BeginningOfTheEnd => RetreatOverWhitespace (After);

  /// <summary>
  /// Advances the character index past all characters belonging to a given list
  /// of characters.
  /// </summary>
  /// <param name="characters">Characters to be skipped.</param>
  public bool AdvancePastCharacters (params char [] characters)
  {
    int start = Position;

    while (Position < After)
    {
      bool charMatch = false;

      char tester = Underlying [Position];
      for (int i = 0; i < characters.Length; i++)
      {
        if (CharacterEquals (tester, characters [i]))
        {
          charMatch = true;
          break;
        }
      }

      if (!charMatch)
        break;

      Position++;
    }

    return Position > start;
  }

  /// <summary>
  /// Advance past a braced block, such as "{ block }". The surrounding braces are
  /// omitted from the returned parser and a parser containing the characters between
  /// the braces, exclusively, will be returned. If this function returns successfully,
  /// you can expect the position to have moved past the closing brace.
  /// </summary>
  public Result<Parser> AdvancePastBraces () => AdvancePastScope ('{', '}');

  /// <summary>
  /// Advance past a text block, with bracket surroundings. The surrounding brackets are
  /// omitted from the returned parser and a parser containing the characters between
  /// the brackets, exclusively, will be returned. If this function returns successfully,
  /// you can expect the position to have moved past the closing bracket.
  /// </summary>
  public Result<Parser> AdvancePastBrackets () => AdvancePastScope ('[', ']');

  /// <summary>
  /// Advance past a text block, with parenthesis surroundings. The surrounding characters are
  /// omitted from the returned parser and a parser containing the characters between
  /// the parentheses, exclusively, will be returned. If this function returns successfully,
  /// you can expect the position to have moved past the closing parenthesis.
  /// </summary>
  public Result<Parser> AdvancePastParentheses () => AdvancePastScope ('(', ')');

  /// <summary>
  /// Advance past a generic scoped pair, such as '{ ... }' or '[ ... ]' or '( ... )'. The surrounding
  /// characters are omitted from the returned parser and a parser containing the characters between
  /// the scope characters, exclusively, will be returned. If this function returns successfully,
  /// you can expect the position to have moved past the closing scope character.
  /// </summary>
  /// <param name="openBrace">Opening scope character, such as '{', '[' or '('.</param>
  /// <param name="closeBrace">Closing scope character, such as '}', ']' or ')'.</param>
  Result<Parser> AdvancePastScope (char openBrace, char closeBrace)
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (this [Position] != openBrace)
      return Failure<Parser> (Position, $"Expected '{openBrace}'.");

    int start = Position;
    var accountant = new BlockAccountant ();
    // The accountant sees the opening brace first, so depth is 1 before scanning. The matching
    // close is the first closeBrace found once depth returns to zero.
    accountant.Update (this);

    // This is not super simple, but we are looking for a corresponding close character for
    // this opening brace - so no writing of results every character, just increase position.
    while (!AtEnd)
    {
      Position++;

      char at = this [Position];

      accountant.Update (this);

      if (!accountant.InAny && at == closeBrace)
      {
        Position++;
        break;
      }
    }

    // Still being inside a block at the end of the range means the close was never found. Position
    // is restored by the state object.
    if (accountant.InAny)
      return Failure<Parser> (start, $"Missing '{closeBrace}' to signal end of block.");

    // The inner parser excludes both braces, so its length is the span minus 2. Comments were
    // already removed from Underlying, so it isn't done again.
    var inner = new Parser (Underlying, start + 1, Position - start - 2, ConsiderTrailing, wipeComments: false);
    return state.Return (inner, start);
  }

  /// <summary>
  /// Advance past a literal word that can appear anywhere.
  /// </summary>
  public Result<string> AdvancePastWord (string word, Func<char, bool>? validateTrailingCharacter = null)
  {
    if (Position + word.Length > After)
      return Failure<string> (Position, After, $"Remaining text is too short to fit '{word}'.");

    int s0 = Position;
    if (!CharacterEquals (this [s0], word [0]))
      return Failure<string> (s0, s0 + word.Length, $"'{word}' not found at position.");

    string valid = Underlying.Substring (s0, word.Length);
    if (string.Equals (word, valid, Comparison))
    {
      if (validateTrailingCharacter != null)
      {
        var next = this [s0 + word.Length];
        if (!validateTrailingCharacter (next))
          return Failure<string> (s0 + word.Length + 1, s0 + word.Length + 1, "Invalid trailing character.");
      }

      Position += word.Length;
      return Success (s0, s0 + word.Length, valid);
    }

    return Failure<string> (Position, $"'{word}' not found at position.");
  }

  /// <summary>
  /// Advances a parser to the end of its content.
  /// </summary>
  /// <returns>Result containing a truncated substring. The substring should only contain
  /// characters between the first non-whitespace character after the starting position and
  /// the last non-whitespace character up to the original end index. If an already truncated
  /// content parser is returned by this function, its Exhausted property will be true.</returns>
  public Result<Parser> AdvanceToEnd (bool omitTrailingWhitespace = true)
  {
    int eosPosition = After;
    if (omitTrailingWhitespace)
      eosPosition = RetreatPastWhitespace (After - 1) + 1;

    if (Position >= eosPosition)
      return Failure<Parser> (eosPosition, After, "Parser already at end.");

    var p = new Parser (Underlying, Position, eosPosition - Position, ConsiderTrailing);

    Position = eosPosition;
    return Success (p.Start, p.After, p);
  }

  /// <summary>
  /// Tries to read a '+' or '-' sign from the normal character set. This function returns 1 if
  /// no sign was consumed and either 1 or -1 if one was. If a negative sign is consumed,
  /// this function will output a normalised negative symbol if a string builder is provided
  /// in the <paramref name="builder"/> configuration.
  /// </summary>
  int ConsumeSignNormal (StringBuilder? builder = null)
  {
    if (this [Position] == '+')
    {
      Position++;
      return 1;
    }

    if (this [Position] == '-')
    {
      Position++;
      builder?.Append ('-');
      return -1;
    }

    return 1;
  }

  /// <summary>
  /// Tries to read a '+' or '-' sign from the superscript character set. This function returns 1 if
  /// no sign was consumed, 0 if a non-consumed sign is present, and either 1 or -1 if one was found.
  /// If a negative sign is consumed, this function will output a normalised negative symbol to
  /// ensure correct parsing.
  /// </summary>
  int ConsumeSignSuperscript (StringBuilder? builder = null)
  {
    if (this [Position] == '⁺')
    {
      Position++;
      return 1;
    }

    if (this [Position] == '⁻')
    {
      Position++;
      builder!.Append ('-');
      return -1;
    }

    return 0;
  }

  /// <summary>
  /// Try to consume a sequence of base-10 digits. Digits can be separated using the underscore
  /// character, but not in a sequence - so 7__7 is illegal, but 7_7 is fine. Underscore digit
  /// separators may not appear at the end of a sequnce, so 77_ is not legal.
  /// </summary>
  bool ConsumeDigitsNormal (StringBuilder builder)
  {
    using var state = PositionState;

    char at = this [Position];
    if (!char.IsDigit (at))
    {
      state.Forget ();
      return false;
    }

    builder.Append (at);
    while (!AtEnd)
    {
      Position++;
      at = this [Position];

      if (char.IsDigit (at))
        builder.Append (at);
      else if (at == '_')
      {
        // An underscore is only allowed between digits. "7_7" passes, while "7__7" and "77_" fail
        // and rewind the whole digit run through the position state.
        if (!char.IsDigit (this [Position + 1]))
          return false;
      }
      else
        break;
    }

    state.Forget ();
    return true;
  }

  /// <summary>
  /// Try to consume a sequence of superscript base-10 digits. Digits may not be separated by an
  /// underscore character (unlike normal digits.)
  /// </summary>
  /// <returns>True if at least one superscript digit was successfully consumed, otherwise false.</returns>
  bool ConsumeDigitsSuperscript (StringBuilder builder)
  {
    char at = this [Position];
    if (!IsSuperscriptDigit (at))
      return false;

    builder.Append (NormaliseSuperscript (at));
    while (!AtEnd)
    {
      Position++;
      at = this [Position];

      if (!IsSuperscriptDigit (at))
        break;

      builder.Append (NormaliseSuperscript (at));
    }

    return true;
  }

  /// <summary>
  /// Read a single integer or decimal number. This function may replace '.' and '_' characters
  /// if present in the provided <see cref="StringBuilder"/>, and will also update the builder
  /// by appending within the current builder sequence.
  /// </summary>
  bool ConsumeDecimalNormal (StringBuilder builder, bool allowSignPrefix)
  {
    using var state = PositionState;

    if (allowSignPrefix)
      ConsumeSignNormal (builder);

    bool foundDigit = ConsumeDigitsNormal (builder);

    char at = this [Position];
    // A '.' only counts as a decimal point when a digit follows. "3." therefore leaves the dot
    // unread, and ".5" gets a '0' prefix so it reads as 0.5.
    if (at == '.' && char.IsDigit (this [Position + 1]))
    {
      if (!foundDigit)
      {
        foundDigit = true;
        builder.Append ('0'); // Allow decimal points without integer part.
      }

      Position++;
      builder.Append ('.');
      ConsumeDigitsNormal (builder);

      // A trailing ellipsis after the decimals, as in "0.333…", is consumed and ignored.
      if (this [Position] == '…')
        Position++;
    }
    else if (IsFractionSymbol (at))
    {
      // Only consume a fraction if it is not followed by '.', or a decimal digit,
      // or another fraction symbol.
      var next = this [Position + 1];
      // A fraction glyph is refused when another digit, fraction or decimal part follows, so "½5"
      // or "½.5" is not read as a number. "3½" becomes "3" followed by ".5", which reads as 3.5.
      if (char.IsDigit (next) || IsFractionSymbol (next))
        return false;

      if (next == '.')
      {
        var after = this [Position + 2];
        if (char.IsDigit (after) || IsFractionSymbol (after))
          return false;
      }

      if (!foundDigit)
      {
        foundDigit = true;
        builder.Append ('0'); // Allow fractions without integer part.
      }

      builder.Append (ExpandFraction (at));
      Position++;
    }

    if (!foundDigit)
      return false;

    state.Forget ();
    return true;
  }

  /// <summary>
  /// Try to read an exponent expression in scientific notation. If scientific notation is
  /// unsuccessfully parsed and a failure message is provided, the failure message should
  /// be displayed to the user. If this method return <c>true</c>, the exponent was succesfully
  /// parsed.
  /// </summary>
  bool ConsumeScientificNotation (StringBuilder builder, out string? failure)
  {
    var original = Position;

    char at = this [Position];

    // Try to consume +E… or -E… (but don't allow sc notation between signs and digits.)
    if (at == 'e' || at == 'E')
    {
      Position++;
      builder.Append ('E');
      ConsumeSignNormal (builder);
      if (!ConsumeDigitsNormal (builder))
      {
        failure = $"An '{at}' symbol must be followed by an integer exponent.";
        Position = original;
        return false;
      }

      failure = null;
      return true;
    }

    if (at == '*' || at == '×' || at == '·')
    {
      // The multiplication forms "*10", "×10" and "·10" are rewritten to 'E', followed by a
      // whole-number exponent after '^' or in superscript. For example, "3×10⁵" becomes "3E5".
      if (this [Position + 1] == '1' && this [Position + 2] == '0')
      {
        Position += 3;
        builder.Append ('E');
        return ConsumeExponentNotation (builder, true, true, allowFractional: false, out failure);
      }
    }

    Position = original;
    failure = null;
    return false;
  }

  bool ConsumeExponentNotation (StringBuilder builder, bool allowOperator, bool allowSuperscript, bool allowFractional, out string? failure)
  {
    var original = Position;

    if (allowOperator && this [Position] == '^')
    {
      Position++;

      // A fractional exponent is only allowed for the plain power form. "2^0.5" works through the
      // decimal reader, while the scientific path above passes false.
      if (allowFractional)
      {
        // since 'allowOperator' is true, we can use normal digits of any kind.
        if (!ConsumeDecimalNormal (builder, allowSignPrefix: true))
        {
          failure = "A '^' operator must be followed by regular digits.";
          Position = original;
          return false;
        }
      }
      else
      {
        // No decimal or fractional exponents for us, sorry.
        ConsumeSignNormal (builder);
        if (!ConsumeDigitsNormal (builder))
        {
          failure = "A '^' operator must be followed by regular digits.";
          Position = original;
          return false;
        }
      }

      failure = null;
      return true;
    }

    if (allowSuperscript)
    {
      // A superscript exponent may start with a superscript sign. A lone sign without a
      // superscript digit after it is an error, not a plain end of the number.
      if (IsSuperscriptSign (this [Position]) || IsSuperscriptDigit (this [Position]))
      {
        ConsumeSignSuperscript (builder);
        if (!ConsumeDigitsSuperscript (builder))
        {
          failure = "Exponent must consist of at least one superscript digit.";
          Position = original;
          return false;
        }

        failure = null;
        return true;
      }
    }

    failure = null;
    return false;
  }

  static bool IsSuperscriptSign (char c) => c == '⁻' || c == '⁺';

  static bool IsSuperscriptDigit (char c) => c == '⁰' || c == '¹' || c == '²' || c == '³' || c == '⁴' || c == '⁵' || c == '⁶' || c == '⁷' || c == '⁸' || c == '⁹';

  static char NormaliseSuperscript (char c)
  {
    return c switch
    {
      '⁰' => '0',
      '¹' => '1',
      '²' => '2',
      '³' => '3',
      '⁴' => '4',
      '⁵' => '5',
      '⁶' => '6',
      '⁷' => '7',
      '⁸' => '8',
      '⁹' => '9',
      '⁻' => '-',
      '⁺' => '+',
      _ => throw new Exception ($"'{c}' is not a supported superscript character."),
    };
  }

  static bool IsFractionSymbol (char c)
  {
    return c switch
    {
      '¼' or
      '½' or
      '¾' or
      '⅓' or
      '⅔' or
      '⅕' or
      '⅖' or
      '⅗' or
      '⅘' or
      '⅙' or
      '⅚' or
      '⅛' or
      '⅜' or
      '⅝' or
      '⅞' => true,
      _ => false,
    };
  }

  static string ExpandFraction (char c)
  {
    return c switch
    {
      '¼' => ".25",
      '½' => ".5",
      '¾' => ".75",
      '⅓' => ".3333333333333333",
      '⅔' => ".6666666666666667",
      '⅕' => ".2",
      '⅖' => ".4",
      '⅗' => ".6",
      '⅘' => ".8",
      '⅙' => ".1666666666666667",
      '⅚' => ".8333333333333333",
      '⅛' => ".125",
      '⅜' => ".375",
      '⅝' => ".625",
      '⅞' => ".875",
      _ => throw new Exception ($"Symbol '{c}' is not a fraction.")
    };
  }

  /// <summary>
  /// Read an integer using CL standards for integer notation.
  /// </summary>
  public Result<int> ReadInteger ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    // A value wrapped in parentheses is read from inside them. The outer state's trailing check
    // still applies to the text after the ')'.
    Parser reader = this;
    var argsResult = AdvancePastParentheses ();
    if (argsResult.Success)
    {
      reader = argsResult.Value!;
      reader.SkipWhitespace ();
    }

    var result = reader.ReadIntegerInternal ();
    return state.Return (result);
  }

  /// <summary>
  /// Internal implementation of the ReadInteger function; this function
  /// will clip the range of the results to fit within a signed int32.
  /// Call ReadInteger instead if you don't have any need for this parser's
  /// state management, or don't wish to call the important SkipWhitespace
  /// method.
  /// </summary>
  Result<int> ReadIntegerInternal ()
  {
    using var state = PositionState;
    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<int> (state.Position, "Integers must start with a sign or a digit.");

    int from = Position;
    var builder = new StringBuilder ();

    ConsumeSignNormal (builder);
    if (!ConsumeDigitsNormal (builder))
      return Failure<int> (from, "An integer requires at least one digit.");

    if (this [Position] == '.' && char.IsDigit (this [Position + 1]))
      return Failure<int> (Position, AdvanceShortOfWhitespace (Position), "Integers may not end with a decimal symbol followed by additional digits.");

    if (char.IsLetter (this [Position]))
      return Failure<int> (Position, AdvanceShortOfWhitespace (Position), "Integers may not end with a letter.");

    if (IsFractionSymbol (this [Position]))
      return Failure<int> (Position, Position, "Integers may not end with a fraction.");

    if (int.TryParse (builder.ToString (), out var value))
      return state.Return (value, int.MinValue, int.MaxValue);

    return Failure<int> (from, "Digit sequence exceeds the limits of 32-bit integers.");
  }

  /// <summary>
  /// Read an integer using CL standards for integers. There is no clipping of the 
  /// integer value returned, so the parser may be able to return integers that
  /// are out of the Int32 range.
  /// </summary>
  public Result<BigInteger> ReadBigInteger ()
  {
    using var base_state = PositionState;

    // Step in a layer of protection first.
    Parser reader = this;
    var argsResult = AdvancePastParentheses ();
    if (argsResult.Success)
    {
      reader = argsResult.Value!;
      reader.SkipWhitespace ();
    }

    var result = reader.ReadBigIntegerInternal ();
    return base_state.Return (result);
  }

  Result<BigInteger> ReadBigIntegerInternal ()
  {
    using var state = PositionState;
    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Result<BigInteger>.Fail ("End of text.", Underlying, Position, Position + 1);

    var builder = new StringBuilder ();

    ConsumeSignNormal (builder);
    if (!ConsumeDigitsNormal (builder))
      return Failure<BigInteger> (state.Position, Position, "An integer requires at least one digit.");

    if (this [Position] == '.' && char.IsDigit (this [Position + 1]))
      return Failure<BigInteger> (state.Position, "Integers may not terminate with a decimal symbol plus a digit.");

    if (char.IsLetter (this [Position]))
      return Failure<BigInteger> (state.Position, "Integers may not terminate with a letter.");

    if (IsFractionSymbol (this [Position]))
      return Failure<BigInteger> (state.Position, "Integers may not terminate with a fraction.");

    // The trailing check happens before conversion, so "12 x" reports the trailing text rather
    // than a conversion error.
    if (ConsiderTrailing && !AtEndIgnoringWhitespace)
      return TrailingFailure<BigInteger> ();

    if (BigInteger.TryParse (builder.ToString (), out var value))
      return state.Return (value, int.MinValue, int.MaxValue);

    return Failure<BigInteger> (state.Position, Position, "Digit sequence cannot be parsed as an integer.");
  }

  /// <summary>
  /// Try to read a general number in any format, ignoring any complex numbers - but allowing
  /// expressions or constants.
  /// </summary>
  public Result<double> ReadNumber (bool allowConstants = true, bool allowSymbolics = true)
  {
    using var state = PositionState;

    // Can't read a number of there are none left.
    if (AtEndIgnoringWhitespace)
      return Failure<double> (Position, "Expected number.");


    if (AutoSkipWhitespace)
      SkipWhitespace ();

    // Some numbers may be inside a code block, eg '(5)*3.5'
    Parser reader = this;
    var enclosed = AdvancePastParentheses ();
    if (enclosed.Success)
    {
      reader = enclosed.Value!;
      reader.SkipWhitespace ();
    }

    Result<double> primary;
    // When constants are allowed, the constant reader also covers plain literals, because it falls
    // back to the literal result when no constant follows.
    if (allowConstants)
    {
      primary = reader.ReadNumberConstant ();
      if (primary.Success)
        return state.Return (primary);
    }
    else
    {
      primary = reader.ReadNumberLiteral ();
      if (primary.Success)
        return state.Return (primary);
    }

    if (allowSymbolics)
    {
      var symbolics = reader.ReadNumberSymbolics ();
      // A symbolic result is kept on success, or whenever the text was in parentheses, because a
      // parenthesised input that isn't a plain number can only be an expression.
      if (symbolics.Success || enclosed.Success)
        return state.Return (symbolics);
    }

    return state.Return (primary);
  }

  Result<double> ReadNumberConstant ()
  {
    using var state = PositionState;

    var builder = new StringBuilder ();
    int sign = ConsumeSignNormal (builder);

    if (AtEndIgnoringWhitespace)
      return Failure<double> (state.Position, Position, "A sign must be followed by a digit, a constant or a decimal separator.");

    double lead = 1.0;

    // The literal is read with the trailing check off, because a constant name such as "pi" may
    // follow it, as in "2pi".
    Result<double> leading = null!; // Fight analysers here, because we have 'using ConsiderTrailing'
    using (TrailingState (false))
      leading = ReadNumberLiteral ();

    if (leading.Success)
    {
      lead = leading.Value;

      if (sign < 0)
        leading = leading.WithValue (-leading.Value);
    }

    // A constant needs a non-letter, or the range end, after it, so "e" does not match at the
    // start of "exp". The order of NumericConstants matters because "pi" must be tried before
    // "phi" could match a prefix.
    foreach (var (word, multiplier) in NumericConstants)
    {
      if (ReadFragment (static c => !IsWordContentAlphabetic (c), word).Success)
        return state.Return (sign * lead * multiplier, int.MinValue, int.MaxValue);
    }

    return state.Return (leading);
  }

  /// <summary>
  /// Try to read a number without any kind of framework. This function will
  /// return a successfull parse for any of the following formats;
  /// <em>1, 1.0, .0, 2.56e-7, 5.9e+35, 5*10^90, 4.6e09</em>
  /// </summary>
  /// <returns>A parser result indicating the parsing outcome.</returns>
  Result<double> ReadNumberLiteral ()
  {
    using var state = PositionState;

    var builder = new StringBuilder ();
    ConsumeSignNormal (builder);
    
    if (AtEndIgnoringWhitespace)
      return Failure<double> (state.Position, Position, "A sign must be followed by a digit, a constant or a decimal separator.");

    // All failsafe numbers must start with a digit, or an integer component.
    bool decimalParsed = ConsumeDecimalNormal (builder, false);
    int failPosition = Position;

    if (!decimalParsed)
      return Failure<double> (state.Position, Position, "A number must start with a digit, a decimal separator or a sign symbol.");

    // builder contains something like: ±digits.digits
    bool scOkay = ConsumeScientificNotation (builder, out var failure);
    if (!string.IsNullOrEmpty (failure))
      return Failure<double> (failPosition, Position, failure!);

    if (!scOkay)
    {
      // Check whether exponent notation is okay, no Scientific notation used.
      var expBuilder = new StringBuilder ();
      // Without 'E', a power such as "2^3" or "2³" is read into its own builder and the result is
      // computed with Math.Pow. For example, "2³" gives 8.
      bool exOkay = ConsumeExponentNotation (expBuilder, true, true, allowFractional: true, out var error);
      if (!string.IsNullOrEmpty (error))
        return Failure<double> (failPosition, Position, error!);

      if (exOkay)
      {
        if (!double.TryParse (builder.ToString (), out var baseValue))
          return Failure<double> (state.Position, failPosition, "A number must start with a digit, a decimal separator or a sign symbol.");

        if (!double.TryParse (expBuilder.ToString (), out var exponent))
          return Failure<double> (state.Position, failPosition, "An exponent must start with a digit or a sign symbol.");

        state.Forget ();
        return Success (state.Position, Position, Math.Pow (baseValue, exponent));
      }
    }

    // Parse the accumulated literal and return a state.
    if (double.TryParse (builder.ToString (), out var value))
    {
      // A trailing '%' divides by 100 and '‰' by 1000, so "50%" gives 0.5. The symbol may not be
      // followed by a letter or digit.
      if (this [Position] == '%')
      {
        // A percentage symbol at the end means that this number is supposed
        // to be divided by 100.
        if (char.IsLetterOrDigit (this [Position + 1]))
          return Failure<double> (Position, Position + 1, "Percent symbols may not be followed by letters or numbers.");

        value *= 0.01;
        Advance ();
      }
      else if (this [Position] == '‰')
      {
        // A per mille symbol is the same as a percentage, just with
        // correspondingly lower numbers.
        if (char.IsLetterOrDigit (this [Position + 1]))
          return Failure<double> (Position, Position + 1, "Per mille symbols may not be followed by letters or numbers.");

        value *= 0.001;
        Advance ();
      }

      return state.Return (value, int.MinValue, int.MaxValue);
    }

    return Failure<double> (state.Position, Position, "Invalid number format.");
  }

  /// <summary>
  /// Try to read expressions using infix notation (in a full parser).
  /// </summary>
  /// <returns>A parser result indicating the parsing outcome.</returns>
  Result<double> ReadNumberSymbolics ()
  {
    if (AtEndIgnoringWhitespace)
      return Failure<double> (Position, "Expected numeric expression.");

    using var state = PositionState;
    SkipWhitespace ();
    // Everything to the end of the range is handed to MathNet.Symbolics at once, so this reader
    // always consumes the whole remaining text.
    var expr = TextToEnd ().Trim ();
    Position = BeginningOfTheEnd;

    try
    {
      var symbolic = SymbolicExpression.Parse (expr);
      // Evaluation runs with no variable bindings, so any free symbol makes it throw. The catch
      // below turns that into a failure with the library's message.
      var answer = symbolic.Evaluate (new Dictionary<string, FloatingPoint> ());

      if (answer.IsComplex)
        return Failure<double> (Position, "Complex expressions are not supported.");

      if (answer.IsRealVector)
        return Failure<double> (Position, "Matrix expressions are not supported.");

      if (answer.IsRealMatrix)
        return Failure<double> (Position, "Matrix expressions are not supported.");

      if (answer.IsNegInf)
        return state.Return (double.NegativeInfinity, int.MinValue, int.MaxValue);

      if (answer.IsPosInf)
        return state.Return (double.PositiveInfinity, int.MinValue, int.MaxValue);

      if (answer.IsUndef)
        return state.Return (double.NaN, int.MinValue, int.MaxValue);

      if (answer.IsReal)
        return state.Return (answer.RealValue, int.MinValue, int.MaxValue);

      return Failure<double> (state.Position, "Invalid numeric expression.");
    }
    catch (Exception x)
    {
      return Failure<double> (state.Position, $"Invalid numeric expression: {x.Message}");
    }
  }
  #endregion

  #region Methods - Reader types

  /// <summary>
  /// Try to read an angle from the parser, using any accepted format.
  /// </summary>
  public Result<Angle> ReadAngle ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    Parser reader = this;
    var argsResult = AdvancePastParentheses ();
    if (argsResult.Success)
    {
      reader = argsResult.Value!;
      reader.SkipWhitespace ();
    }

    var result = reader.ReadAngleInternal ();
    return state.Return (result);
  }

  Result<Angle> ReadAngleInternal ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<Angle> (state.Position, "Expected angle notation.");

    Result<double> leading = null!;
    // The number is read with the trailing check off, because a unit follows it.
    using (TrailingState (false))
      leading = ReadNumber ();

    if (!leading.Success)
      return leading.WithValue (default (Angle));

    // A number ending in '%' has already been scaled by 0.01 by the literal reader. Multiplying by
    // 100 restores the written figure before it is read as a slope.
    if (leading.Text.EndsWith ("%"))
    {
      // Other systems turn this into an angle themselves, but we'll just
      // return an angle based on the slope that is being parsed here.
      var result0 = Success (leading.Start, leading.After, Angle.FromSlope (leading.Value * 100));
      return state.Return (result0);
    }

    var unitsResult = ReadAngleUnit (out var degreeSymbol);
    if (!unitsResult.Success)
      return unitsResult.WithValue (default (Angle));

    _ = degreeSymbol;

    return state.Return (new Angle (leading.Value, unitsResult.Value), int.MinValue, int.MaxValue);
  }

  public static IEnumerable<(string, AngleKind)> AngleUnits
  {
    get
    {
      yield return ("°", AngleKind.Degree);
      yield return ("deg", AngleKind.Degree);
      yield return ("degree", AngleKind.Degree);
      yield return ("degrees", AngleKind.Degree);
      yield return ("rad", AngleKind.Radian);
      yield return ("radian", AngleKind.Radian);
      yield return ("radians", AngleKind.Radian);
      yield return ("%", AngleKind.Grade);
      yield return ("turn", AngleKind.Turn);
      yield return ("turns", AngleKind.Turn);
    }
  }

  Result<AngleKind> ReadAngleUnit (out bool degreeSymbol)
  {
    degreeSymbol = false;

    using var state = PositionState;

    var trimmed = SkipWhitespace ();
    if (AtEndIgnoringWhitespace)
      return Failure<AngleKind> (state.Position, "Missing angle unit symbol or name.");

    using var comparison = ComparisonState (StringComparison.InvariantCultureIgnoreCase);

    foreach (var (word, kind) in AngleUnits)
    {
      // Units must be followed by a non-alphanumeric character, so "deg" does not match inside
      // "degrees" and "rad" does not match inside "radians".
      var wordResult = AdvancePastWord (word, TrailNonAlphaNum);
      if (wordResult.Success)
      {
        degreeSymbol = wordResult.Text == "°";
        // The degree and percent symbols must touch the number. "30 °" is refused while "30 deg"
        // is allowed.
        if (trimmed && degreeSymbol)
          return Failure<AngleKind> (state.Position, Position, "There may be no whitespace in front of a degree symbol.");

        if (trimmed && wordResult.Text == "%")
          return Failure<AngleKind> (state.Position, Position, "There may be no whitespace in front of a grade percent symbol.");

        _ = degreeSymbol;
        return state.Return (kind, int.MinValue, int.MaxValue);
      }
    }

    return Failure<AngleKind> (state.Position, "Missing angle unit symbol or name.");
  }

  public Result<Complex> ReadComplex ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<Complex> (state.Position, "Expected complex number notation.");

    var result0 = ConsumeComplexComponent ();
    if (!result0.Success)
      return result0;

    SkipWhitespace ();

    char sign = this [Position];

    if (sign == '-' || sign == '+')
    {
      Advance ();
      SkipWhitespace ();
      var result1 = ConsumeComplexComponent ();
      if (!result1.Success)
        return Failure<Complex> (state.Position, "Complex number notation involves the addition or subtraction of real or imaginary numbers.");

      // The check for 'i' only looks at the consumed text. "3+4" reads both parts but fails here,
      // because neither part is imaginary.
      if (!Underlying.Substring(state.Position, Position - state.Position).Contains("i"))
        return Failure<Complex>(state.Position, "A complex number must contain the constant 'i'.");

      return state.Return (sign == '-' ? result0.Value - result1.Value : result0.Value + result1.Value, int.MinValue, int.MaxValue);
    }

    return state.Return (result0);
  }

  Result<Complex> ConsumeComplexComponent ()
  {
    using var state = PositionState;

    // The component's sign is read here and applied by hand. The number reader then sees an
    // unsigned value.
    int sign = ConsumeSignNormal ();

    bool ConsumeIConstant ()
    {
      if (this [Position] == 'i')
      {
        Advance ();
        return true;
      }

      return false;
    }

    bool ConsumeMultiplication ()
    {
      using var multiplication = PositionState;
      while (!AtEnd)
      {
        char at = this [Position];
        if (IsInlineWhiteSpace (at))
        {
          Advance ();
          continue;
        }

        if (at == '*' || at == '×' || at == '·')
        {
          Advance ();
          multiplication.Forget ();
          return true;
        }

        return false;
      }

      return false;
    }

    // Either [+-]i or [+-]Num_i or [+-]Num_Num_i or [+-]i_Num
    if (ConsumeIConstant ())
    {
      // This means we're at either +-i or... this is coefficient representation.
      bool multiplied = ConsumeMultiplication ();

      Result<double> number = null!;

      char next = this [AdvancePastWhitespace (Position)];
      if (multiplied || (next != '+' && next != '-'))
      {
        using (TrailingState (false))
          number = ReadNumber();
      }

      if (number != null && number.Success)
      {
        state.Forget ();
        var result0 = Success (state.Position, new Complex (0, sign * number.Value));
        return result0;
      }

      if (multiplied)
        return Failure<Complex> (state.Position, $"The imaginary constant can only be multiplied by a number.");

      state.Forget ();
      return Success (state.Position, new Complex (0, sign));
    }

    Result<double> num0 = null!;
    using (TrailingState (false))
      num0 = ReadNumber ();

    if (!num0.Success)
      return num0.WithValue (Complex.Zero);

    bool mulnum0 = ConsumeMultiplication ();

    if (mulnum0)
      SkipWhitespace ();

    // After a number, 'i' may follow directly ("4i") or after a multiplication sign ("4*i").
    bool iatNum0 = ConsumeIConstant ();

    if (mulnum0 && !iatNum0)
      return Failure<Complex> (state.Position, "Numbers may only be multiplied by the imaginary constant in complex notation.");

    state.Forget ();

    if (iatNum0)
      return Success (state.Position, new Complex (0, sign * num0.Value));

    return Success (state.Position, new Complex (sign * num0.Value, 0));
  }

  /// <summary>
  /// Try to read a null constant using multiple accepted formats.
  /// </summary>
  public IResult ReadNull ()
  {
    using var state = PositionState;
    using var comparison = ComparisonState (StringComparison.InvariantCultureIgnoreCase);

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<object?> (state.Position, "Expected null constant.");

    foreach (var c in NullConstants)
    {
      // Null words must be followed by whitespace or the range end. "nullable" is not read as
      // null.
      if (AdvancePastWord (c, TrailWhitespace).Success)
      {
        state.Forget ();
        return Success<object?> (state.Position, null);
      }
    }

    return Failure<object?> (state.Position, "Not a recognised null constant.");
  }

  static bool TrailWhitespace (char c) => c == '\0' || char.IsWhiteSpace (c);

  static bool TrailNonAlphaNum (char c) => !char.IsLetterOrDigit (c) && !IsFractionSymbol (c) && c != '(' && c != '[' && c != '{';

  public static IEnumerable<string> NullConstants
  {
    get
    {
      yield return "null";
      yield return "void";
      yield return "∅";
    }
  }

  /// <summary>
  /// Try to read a Boolean constant using any accepted format.
  /// </summary>
  public Result<bool> ReadBoolean ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    Parser reader = this;
    var argsResult = AdvancePastParentheses ();
    if (argsResult.Success)
    {
      reader = argsResult.Value!;
      reader.SkipWhitespace ();
    }

    var result = reader.ReadBooleanInternal ();
    return state.Return (result);
  }

  Result<bool> ReadBooleanInternal ()
  {
    using var state = PositionState;
    using var comparison = ComparisonState (StringComparison.InvariantCultureIgnoreCase);

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<bool> (state.Position, "Expected boolean constant.");

    foreach (var (word, value) in BooleanConstants)
    {
      if (AdvancePastWord (word, TrailNonAlphaNum).Success)
        return state.Return (value, int.MinValue, int.MaxValue);
    }

    return Failure<bool> (state.Position, "Not a recognised boolean constant.");
  }

  public static IEnumerable<(string, bool)> BooleanConstants
  {
    get
    {
      yield return ("true", true);
      yield return ("false", false);
      yield return ("on", true);
      yield return ("off", false);
      yield return ("yes", true);
      yield return ("no", false);
    }
  }

  /// <summary>
  /// Try to read a numeric constant.
  /// <list type="bullet">
  /// <item><description>pi</description></item>
  /// <item><description>phi</description></item>
  /// <item><description>tau</description></item>
  /// <item><description>e</description></item>
  /// </list>
  /// </summary>
  public static IEnumerable<(string, double)> NumericConstants
  {
    get
    {
      yield return ("tau", Math.Tau);
      yield return ("phi", (1 + Math.Sqrt (5)) / 2);
      yield return ("pi", Math.PI);
      yield return ("e", Math.E);

      yield return ("τ", Math.Tau);
      yield return ("π", Math.PI);
      yield return ("φ", (1 + Math.Sqrt (5)) / 2);
      yield return ("ɸ", (1 + Math.Sqrt (5)) / 2);
    }
  }

  /// <summary>
  /// Try to read a Time span using a number of accepted formats for a period of time.
  /// </summary>
  public Result<TimeSpan> ReadTime ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    Parser reader = this;
    var argsResult = AdvancePastParentheses ();
    if (argsResult.Success)
    {
      reader = argsResult.Value!;
      reader.SkipWhitespace ();
    }

    var result = reader.ReadTimeInternal ();
    return state.Return (result);
  }

  Result<TimeSpan> ReadTimeInternal ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<TimeSpan> (state.Position, "Expected time notation.");

    using (ComparisonState (StringComparison.InvariantCultureIgnoreCase))
    {
      foreach (var (constant, time) in TimeConstants)
      {
        if (AdvancePastWord (constant, TrailNonAlphaNum).Success)
          return state.Return (time, int.MinValue, int.MaxValue);
      }
    }

    var text = TextToEnd ().Trim ();
    if (text.Contains (':'))
    {
      // "N days hh:mm" is split on the literal " days ". The day count and time are parsed by
      // separate parsers and added together.
      if (text.Contains (" days ", StringComparison.InvariantCultureIgnoreCase))
      {
        var split = text.Split (new string [] { " days " }, StringSplitOptions.RemoveEmptyEntries);
        if (split.Length != 2)
          return Failure<TimeSpan> (Position, After, "Exactly one 'days' separator is allowed in time notation.");

        var pDays = new Parser (split [0]);
        var rDays = pDays.ReadInteger ();
        if (!rDays.Success)
          return rDays.WithValue (default (TimeSpan));

        var pTime = new Parser (split [1]);
        var rTime = pTime.ReadTime ();
        if (!rTime.Success)
          return rTime.WithValue (default (TimeSpan));

        Position = After;
        return state.Return (TimeSpan.FromDays (rDays.Value) + rTime.Value, int.MinValue, int.MaxValue);
      }

      // Use standard .NET parsing of timespans.
      if (TimeSpan.TryParse (text, out var timespan))
      {
        // Position moves by the length of the trimmed text. This assumes the text started at
        // Position with no leading blanks, which the earlier whitespace skip provides.
        Position += text.Length;
        return state.Return (timespan, int.MinValue, int.MaxValue);
      }

      return Failure<TimeSpan> (Position, "Not a valid time notation.");
    }

    return Failure<TimeSpan> (Position, "Time notation requires at least a single colon.");
  }

  public static IEnumerable<(string, TimeSpan)> TimeConstants
  {
    get
    {
      yield return ("breakfast", TimeSpan.FromHours (09));
      yield return ("second breakfast", TimeSpan.FromHours (10));
      yield return ("elevenses", TimeSpan.FromHours (11));
      yield return ("noon", TimeSpan.FromHours (12));
      yield return ("lunch", TimeSpan.FromHours (13));
      yield return ("luncheon", TimeSpan.FromHours (13));
      yield return ("dinner", TimeSpan.FromHours (18));
      yield return ("supper", TimeSpan.FromHours (21));
    }
  }

  public static IEnumerable<(string, DateTime)> DateConstants
  {
    get
    {
      // "today", "yesterday" and "tomorrow" are all derived from one Now reading. "utcnow" is read
      // separately.
      var now = DateTime.Now;
      yield return ("now", now);
      yield return ("utcnow", DateTime.UtcNow);
      yield return ("today", new DateTime (now.Year, now.Month, now.Day));
      yield return ("yesterday", new DateTime (now.Year, now.Month, now.Day) - TimeSpan.FromHours (24));
      yield return ("tomorrow", new DateTime (now.Year, now.Month, now.Day) + TimeSpan.FromHours (24));
    }
  }

  /// <summary>
  /// Try to read a Date using a number of acceptable formats for a point in time.
  /// <item><description>now</description></item>
  /// <item><description>utcnow</description></item>
  /// <item><description>today</description></item>
  /// <item><description>yesterday</description></item>
  /// <item><description>tomorrow</description></item>
  /// <item><description>A date and time in the form: yyyy/MM/dd HH:mm</description></item>
  /// </summary>
  public Result<DateTime> ReadDate ()
  {
    var dateTime = default (DateTime?);

    using var state = PositionState;
    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<DateTime> (state.Position, "Expected date notation.");

    using (ComparisonState (StringComparison.InvariantCultureIgnoreCase))
    {
      foreach (var (constant, date) in DateConstants)
      {
        if (AdvancePastWord (constant, TrailNonAlphaNum).Success)
          return state.Return (date);
      }
    }

    if (char.IsDigit (this [Position]))
    {
      Result<TimeSpan> timeResult;
      // Year, month and day are read with the trailing check off, because separators and an
      // optional time follow.
      using (TrailingState (false))
      {
        // Parse year
        var yearText = ReadInteger ();
        if (!yearText.Success)
          return Failure<DateTime> (state.Position, "A date must start with a year integer.");

        // Years must have four digits, from 1000 to 9999.
        if (yearText.Value < 1000)
          return Failure<DateTime> (state.Position, "The year value may not be less than 1000 CE.");

        if (yearText.Value > 9999)
          return Failure<DateTime> (state.Position, "The year value may not exceed 9999 CE.");

        char divider = this [Position];
        if (divider != '/' && divider != '.' && divider != '-')
          return Failure<DateTime> (Position, "Date notation only allows slashes, hyphens and periods as separators.");

        // Parsing month of the year -- first numeric, then three letter and finally the full name.
        Position++;
        var monthFrom = Position;
        var monthResult = ReadInteger ();
        var monthValue = -1;

        if (monthResult.Success)
        {
          monthValue = monthResult.Value;
          // A numeric month outside 1 to 12 fails here. A non-numeric month goes to the name
          // lookup.
          if (monthValue < 1 || monthValue > 12)
            return Failure<DateTime> (monthFrom, "The month value must be in the 1-12 range.");
        }
        else
        {
          // Read anything from here until the end of this parser, or the next slash or period.
          var monthFound = Underlying.IndexOf (divider, monthFrom);

          if (monthFound < 0)
            return Failure<DateTime> (monthFrom, "Date notation requires a month, followed by a separator and a day number.");

          // Now got a range from monthFrom to monthFound, of things that may be months at least
          var valid = Underlying.Substring (monthFrom, monthFound - monthFrom);
          monthValue = ToMonth (valid);

          if (monthValue < 1)
            return Failure<DateTime> (monthFrom, monthFound, $"'{valid}' is not a recognised month name or abbreviation.");

          Position = monthFound;
        }

        // If the last parse succeeded, we're now standing at a divider. If the second
        // parse succeeded, this means that the last character is the month name.
        if (this [Position] != divider)
          return Failure<DateTime> (Position, "Date notation requires two separators, one between the year and the month, and one between the month and the day.");

        Position++;
        var dayFrom = Position;
        var dayResult = ReadInteger ();
        if (!dayResult.Success)
          return Failure<DateTime> (dayFrom, "Date notation requires an integer representig the day of the month.");

        if (dayResult.Value < 1 || dayResult.Value > 31)
          return Failure<DateTime> (dayFrom, "The day integer in date notation must be in the 1-31 range.");

        // A third separator of the same kind is refused, as in "2024/01/02/03".
        if (this [Position] == divider)
          return Failure<DateTime> (Position, "Date notation allows only two separators.");

        if (char.IsLetter (this [Position]))
          return Failure<DateTime> (Position, "Date notation may not be followed by a letter.");

        // Use try-catch to convert an exception to a parser error.
        try { dateTime = new DateTime (yearText.Value, monthValue, dayResult.Value); }
        catch (Exception x) { return Failure<DateTime> (state.Position, "Not a valid date: " + x.Message); }
      }

      // Optionally parse time of day as well
      timeResult = ReadTime ();
      if (timeResult.Success)
      {
        var dt = dateTime ?? DateTime.Now;
        dt += timeResult.Value;
        dateTime = dt;
      }

      if (dateTime != null)
        return state.Return (dateTime.Value, int.MinValue, int.MaxValue);
    }

    return Failure<DateTime> (Position, "Not a valid date notation.");
  }

  static int ToMonth (string text)
  {
    if (string.IsNullOrEmpty (text))
      return -1;

    switch (char.ToLowerInvariant (text [0]))
    {
      case 'j':
        switch (text.ToLowerInvariant ())
        {
          case "jan":
          case "january":
            return 1;
          case "jun":
          case "june":
            return 6;
          case "jul":
          case "july":
            return 7;
          default:
            return -1;
        };

      case 'f':
        switch (text.ToLowerInvariant ())
        {
          case "feb":
          case "february":
            return 2;
          default:
            return -1;
        };

      case 'm':
        switch (text.ToLowerInvariant ())
        {
          case "mar":
          case "march":
            return 3;
          case "may":
          case "june":
            return 5;
          default:
            return -1;
        };

      case 'a':
        switch (text.ToLowerInvariant ())
        {
          case "apr":
          case "april":
            return 4;
          case "aug":
          case "august":
            return 8;
          default:
            return -1;
        };

      case 's':
        switch (text.ToLowerInvariant ())
        {
          case "sep":
          case "september":
            return 9;
          default:
            return -1;
        };

      case 'o':
        switch (text.ToLowerInvariant ())
        {
          case "oct":
          case "october":
            return 10;
          default:
            return -1;
        };

      case 'n':
        switch (text.ToLowerInvariant ())
        {
          case "nov":
          case "november":
            return 11;
          default:
            return -1;
        };

      case 'd':
        switch (text.ToLowerInvariant ())
        {
          case "dec":
          case "december":
            return 12;
          default:
            return -1;
        };
    }

    return -1;
  }

  /// <summary>
  /// Try to read a guid from the parser using several formats for guids. Please note
  /// that the powershell literal notation for guids is not parseable by this function.
  /// </summary>
  public Result<Guid> ReadGuid ()
  {
    using var state = PositionState;
    var builder = new StringBuilder (32);

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    var result0 = AdvancePastBraces ();
    if (!result0.Success)
      result0 = AdvancePastParentheses ();

    if (result0.Success)
    {
      // When braces or parentheses wrap the GUID, all 32 digits must fill the inside, apart from
      // whitespace.
      result0.Value!.SkipWhitespace ();
      var result1 = result0.Value.ReadGuidInternal ();
      if (!result0.Value.AtEndIgnoringWhitespace)
        return Failure<Guid> (state.Position, result0.Value.Position, "Too many characters inside the braces for a valid Guid.");

      return state.Return (result1);
    }

    state.Forget ();
    // Both wrapper attempts failed. Position is reset by hand and the state is dropped, so the
    // unwrapped read controls where it ends.
    Position = state.Position;
    return ReadGuidInternal ();
  }

  Result<Guid> ReadGuidInternal ()
  {
    using var state = PositionState;
    var builder = new StringBuilder (32);

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    // There must be at least 32 characters left from Position, counting hyphens. The check uses
    // >, so exactly 32 remaining characters are accepted.
    if (Position + 32 > After)
      return Failure<Guid> (Position, "A Guid requires at least 32 hexadecimal digits.");

    // 01234567-0123-4567-2345-ABCDEF012345
    // 12345678123412342345ABCDEF012345
    int hyphens = -1;

    while (!AtEnd)
    {
      char character = this [Position++];
      if (character.IsHexDigit ())
      {
        builder.Append (character);
        // Reading stops as soon as the 32nd hex digit is seen. The next character must not be
        // another hex digit or hyphen, so longer runs don't get cut short silently.
        if (builder.Length != 32)
          continue;

        var after = this [Position];
        if (after.IsHexDigit () || after == '-')
          return Failure<Guid> (state.Position, "A valid Guid format must contain 32 hexadecimal digits followed by something else.");

        if (Guid.TryParse (builder.ToString (), out var value))
        {
          state.Forget ();
          return Success (state.Position, value);
        }

        return Failure<Guid> (state.Position, "Not a valid Guid format.");
      }

      if (character == '-')
      {
        // Hyphens are only accepted after 8, 12, 16 and 20 digits, in that order, which is the
        // standard 8-4-4-4-12 grouping. Hyphens are optional, but any hyphen must be in the right
        // place.
        switch (hyphens)
        {
          case -1:
            if (builder.Length != 8)
              return Failure<Guid> (Position, "The first hyphen in Guid notation must occur after the first 8 digits.");

            hyphens = 8;
            break;

          case 8:
            if (builder.Length != 12)
              return Failure<Guid> (Position, "The second hyphen in Guid notation must occur after the first 12 digits.");

            hyphens = 12;
            break;

          case 12:
            if (builder.Length != 16)
              return Failure<Guid> (Position, "The third hyphen in Guid notation must occur after the first 16 digits.");

            hyphens = 16;
            break;

          case 16:
            if (builder.Length != 20)
              return Failure<Guid> (Position, "The fourth hyphen in Guid notation must occur after the first 20 digits.");

            hyphens = 20;
            break;

          default:
            return Failure<Guid> (Position, "Only four hyphens may appear in Guid notation.");
        }
      }
      else
        return Failure<Guid> (Position, "Guid notation must consist solely of hexadecimal digits and hyphens.");
    }

    return Failure<Guid> (state.Position, "Not a valid GUID format.");
  }

  /// <summary>
  /// Reads a line of text that may or may not be surrounded by quotation marks.
  /// </summary>
  /// <param name="stripSurroundingQuotes">This text input may be presented as a quoted string literal.
  /// If true, any surrounding quotes will be stripped from the string before it's returned without restoring
  /// escaped characters in the text buffer.</param>
  /// <param name="omitWhitespace">If true, whitespace will be stripped from the beginning and the end of
  /// the text output.</param>
  public Result<string> ReadText (bool stripSurroundingQuotes, bool omitWhitespace)
  {
    int from;

    if (stripSurroundingQuotes)
    {
      var result0 = ReadQuotedLiteral ();
      if (result0.Success)
        return result0;
    }

    if (omitWhitespace)
    {
      from = AdvancePastWhitespace (Position);
      int toIndex = BeginningOfTheEnd;

      if (from >= toIndex)
        return Failure<string> (Position, After, "Expected text.");

      Position = toIndex;
      return Success (from, toIndex, Underlying.Substring (from, toIndex - from));
    }

    from = Position;
    Position = After;
    return Success (from, After, Underlying.Substring (from, Position - from));
  }

  /// <summary>
  /// Scan ahead until a non-whitespace character is found, and determine whether
  /// the character is a quotation mark. If a quotation mark was found, this
  /// function attempts to process any text until a code pair of that character is
  /// encountered. Otherwise, the function will fail and return null.
  /// </summary>
  public Result<string> ReadQuotedLiteral ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    int start = Position;
    char beginsWith = this [start];

    switch (beginsWith)
    {
      case '"':
      case '\'':
        return state.Return (ReadQuotedLiteral (beginsWith, '\\'));

      default:
        return Failure<string> (start, "Literals must start with single or double quote.");
    }
  }

  /// <summary>
  /// Reads a quoted literal. This function will skip any leading whitespace, including line breaks, and
  /// then try to read a string of any length surrounded by <paramref name="quoteChar"/> characters,
  /// while noting the <paramref name="escapeChar"/> as an escape character. Therefore, to add a literal
  /// <paramref name="quoteChar"/> character to a quoted literal, precede it with the
  /// <paramref name="escapeChar"/> character.
  /// </summary>
  /// <returns>The inner content of the quoted literal, with escaped characters unescaped.</returns>
  public Result<string> ReadQuotedLiteral (char quoteChar = '"', char escapeChar = '\\')
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    int start = Position;
    if (AtEndIgnoringWhitespace || this [Position] != quoteChar)
      return Failure<string> (start, $"Expected {quoteChar} to start text.");

    // Two quote characters in a row give an empty string and consume both.
    if (this [start + 1] == quoteChar)
    {
      Position += 2;
      return state.Return (String.Empty, start, start + 2);
    }

    var builder = new StringBuilder ();
    bool escaped = false;

    while (!AtEnd)
    {
      Position++;
      char character = this [Position];

      // Each escape character flips the escaped flag, so "\\" followed by a quote ends the string
      // while "\"" does not. The escape characters stay in the output as they are.
      if (character == escapeChar)
        escaped = !escaped;

      if (character == quoteChar && !escaped)
      {
        Position++;
        return state.Return (builder.ToString (), start, int.MaxValue);
      }

      builder.Append (character);
      if (character != escapeChar)
        escaped = false;
    }

    return Failure<string> (start, After, $"Unterminated quoted string - missing closing {quoteChar}.");
  }

  /// <summary>
  /// Try to read a word from the parser, expecting it to start with an alphabetic character.
  /// </summary>
  public Result<string> ReadWord () => ReadWord (IsWordContentAlphabetic, IsWordContentAlphabetic);

  /// <summary>
  /// Try to read a word from the parser, allowing the character predicates to indicate what
  /// can start/continue a word.
  /// </summary>
  public Result<string> ReadWord (Func<char, bool> isWordStart, Func<char, bool> isWordContinuation)
  {
    using var state = PositionState;
    if (AutoSkipWhitespace)
      SkipWhitespace ();

    int start = Position;
    if (AtEndIgnoringWhitespace || !isWordStart (this [Position]))
      return Failure<string> (start, Position, "Expected word.");

    Position++;
    while (!AtEnd)
    {
      if (!isWordContinuation (this [Position]))
        break;

      Position++;
    }

    state.Forget ();

    var result = Underlying.Substring (start, Position - start);
    return Success (start, Position - 1, result);
  }

  /// <summary>
  /// Try to match the content of the parser to one of several fragments. 
  /// </summary>
  /// <param name="fragments">Possible fragments to try and match.</param>
  /// <returns>A successful result containing the matched fragment, or a failure containing no results.</returns>
  public Result<string> ReadFragment (params string [] fragments) => ReadFragment (IsWordTerminator, fragments);

  /// <summary>
  /// Try to match the content of the parser to one of several fragments, beginning at the
  /// current character position in the parser. The parser will fail if a prefix was found
  /// but no exact match was found.
  /// </summary>
  /// <param name="isTerminator">Predicate to determine which character qualifies as a word
  /// terminator. Words need to be ended by either this predicate, the end of the parser range, or
  /// be exact matches.</param>
  /// <param name="fragments">Possible fragments to try and match.</param>
  /// <returns>A successful result containing the matched fragment, or a failure
  /// containing no results.</returns>
  public Result<string> ReadFragment (Func<char, bool> isTerminator, params string [] fragments)
  {
    using var state = PositionState;
    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<string> (Position, Position, $"Expected one of: {string.Join (", ", fragments)}");

    int from = Position;

    // Sorts fragments from longest to shortest, so larger fragments will be matched first.
    Array.Sort (fragments, (a, b) => b.Length.CompareTo (a.Length));

    foreach (var fragment in fragments)
    {
      if (TryMatchFragment (fragment, isTerminator))
      {
        state.Forget ();
        return Success (from, Position, fragment);
      }
    }

    return Failure<string> (Position, Position, $"Expected one of: {string.Join (", ", fragments)}");
  }

  /// <summary>
  /// Private implementation detail for the ReadFragment function.
  /// </summary>
  bool TryMatchFragment (string word, Func<char, bool> isTerminator)
  {
    if (Position + word.Length > After)
      return false;

    if (!string.Equals (Underlying.Substring (Position, word.Length), word, Comparison))
      return false;

    int after = Position + word.Length;
    // A fragment only matches when the next character is a terminator or the range end.
    if (after < After && !isTerminator (Underlying [after]))
      return false;

    Position = after;
    return true;
  }
  #endregion

  #region Methods - complex reader methods

  /// <summary>
  /// Gets a well-known list of numbers that can be used to describe a plane.
  /// </summary>
  /// <remarks>
  /// <list type="bullet">
  /// <item><description>xy</description></item>
  /// <item><description>xz</description></item>
  /// <item><description>yx</description></item>
  /// <item><description>yz</description></item>
  /// <item><description>zx</description></item>
  /// <item><description>zy</description></item>
  /// </list>
  /// </remarks>
  public static IEnumerable<(string, Plane)> PlaneConstants
  {
    get
    {
      yield return ("xy", Plane.WorldXY);
      // These planes are built by setting fields directly, not through the constructor. The axes
      // are written exactly as they should be.
      yield return ("xz", new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.ZAxis, ZAxis = -Vector3d.YAxis });
      yield return ("yx", new Plane { Origin = Point3d.Origin, XAxis = Vector3d.YAxis, YAxis = Vector3d.XAxis, ZAxis = -Vector3d.ZAxis });
      yield return ("yz", Plane.WorldYZ);
      yield return ("zx", Plane.WorldZX);
      yield return ("zy", new Plane { Origin = Point3d.Origin, XAxis = Vector3d.ZAxis, YAxis = Vector3d.YAxis, ZAxis = -Vector3d.XAxis });
    }
  }

  /// <summary>
  /// Get a well-known list of numbers that can be used to describe a unit vector.
  /// </summary>
  /// <remarks>
  /// <list type="bullet">
  /// <item><description>x</description></item>
  /// <item><description>x-axis</description></item>
  /// <item><description>-x</description></item>
  /// <item><description>-x-axis</description></item>
  /// <item><description>world-x</description></item>
  /// <item><description>-world-x</description></item>
  /// <item><description>y</description></item>
  /// <item><description>-y</description></item>
  /// <item><description>y-axis</description></item>
  /// <item><description>-y-axis</description></item>
  /// <item><description>world-y</description></item>
  /// <item><description>-world-y</description></item>
  /// <item><description>z</description></item>
  /// <item><description>z-axis</description></item>
  /// <item><description>-z</description></item>
  /// <item><description>-z-axis</description></item>
  /// <item><description>world-z</description></item>
  /// <item><description>-world-z</description></item>
  /// </list>
  /// </remarks>
  public static IEnumerable<(string, Vector3d)> VectorConstants
  {
    get
    {
      string [] names = new string [] { "x", "y", "z" };
      Vector3d [] axes = new Vector3d [] { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };

      for (int i = 0; i < names.Length; i++)
      {
        // Each axis gets eight spellings, with and without a minus sign, "axis" and "world". A
        // word only matches when it is the whole remaining text, because the caller compares
        // against the trimmed text.
        yield return (names [i]!, axes [i]);
        yield return ($"-{names [i]}", -axes [i]);
        yield return ($"{names [i]}axis", axes [i]);
        yield return ($"-{names [i]}axis", -axes [i]);
        yield return ($"{names [i]}-axis", axes [i]);
        yield return ($"world{names [i]}", axes [i]);
        yield return ($"-world{names [i]}", -axes [i]);
        yield return ($"world-{names [i]}", axes [i]);
      }

      yield return ("zero", Vector3d.Zero);
    }
  }

  public Result<double []> ReadCoordinates ()
  {
    using var state = PositionState;

    var args = ReadArguments ();
    // A single value is not a coordinate. At least two comma- or space-separated numbers are
    // needed.
    if (!args.Success || args.Value.Count <= 1)
      return Failure<double []> (state.Position, "A coordinate must take the form of a list with at least two elements.");

    if (ConsiderTrailing && !AtEndIgnoringWhitespace)
      return TrailingFailure<double[]> ();

    if (args.Value.AllPositional)
    {
      double [] results = new double [args.Value.Count];
      for (int i = 0; i < args.Value.Count; i++)
      {
        var value = args.Value [i].Parser.TryParse<double> ();
        if (!value.Success)
          return value.WithValue<double []> (null);

        results [i] = value.Value;
      }

      return state.Return (results.ToArray (), int.MinValue, int.MaxValue);
    }

    if (args.Value.AllNamed)
      return args.Value.Fail<double []> ("Coordinate values may not be named.");

    return args.Value.FailMixedNaming<double []> ("coordinates");
  }

  /// <summary>
  /// Try to read a point from the parser, using any of the accepted notations.
  /// </summary>
  /// <returns>A successful <see cref="Result{T}" /> containing the point that was parsed,
  /// or a failure indicating why the parse was unsuccessful.</returns>
  public Result<Rhino.Geometry.Point2d> ReadPoint2 ()
  {
    using var state = PositionState;
    Parser argsParser = this;

    var method = ReadMethod ();
    if (method.Success)
    {
      var name = method.Value.Item1.Text.ToLowerInvariant ();
      if (!CtorPoint2.Contains (name))
        return Failure<Rhino.Geometry.Point2d> (method.Value.Item1.Start, method.Value.Item1.After, $"'{name}' is not a uv-point constructor.");

      argsParser = method.Value.Item2;
    }

    var result = argsParser.ReadCoordinates ();
    if (!result.Success)
      return result.WithValue<Rhino.Geometry.Point2d> (default (Rhino.Geometry.Point2d));

    if (result.Value.Length == 2)
      return state.Return (new Rhino.Geometry.Point2d (result.Value [0], result.Value [1]), int.MinValue, int.MaxValue);

    return Failure<Rhino.Geometry.Point2d> (state.Position, "A uv-point must have a coordinate consisting of exactly 2 numbers.");
  }

  /// <summary>
  /// Try to read a 3d point from the parser, using any of the accepted notations.
  /// </summary>
  /// <returns>A successful <see cref="Result{T}" /> containing the point that was parsed,
  /// or a failure indicating why the parse was unsuccessful.</returns>
  public Result<Rhino.Geometry.Point3d> ReadPoint3 ()
  {
    using var state = PositionState;
    Parser argHome = this;

    // Argument list overrides point ctors.
    var method = ReadMethod ();
    if (method.Success)
    {
      var name = method.Value.Item1.Text.ToLowerInvariant ();
      if (!CtorPoint3.Contains (name))
        return Failure<Rhino.Geometry.Point3d> (method.Value.Item1.Start, method.Value.Item1.After, $"'{name}' is not a point constructor.");

      argHome = method.Value.Item2;
    }

    // Coordinates
    var coordinates = argHome.ReadCoordinates ();
    if (!coordinates.Success)
      return coordinates.WithValue<Rhino.Geometry.Point3d> (default (Rhino.Geometry.Point3d));

    if (coordinates.Value.Length == 2)
      return state.Return (new Rhino.Geometry.Point3d (coordinates.Value [0], coordinates.Value [1], 0.0), int.MinValue, int.MaxValue);

    if (coordinates.Value.Length == 3)
      return state.Return (new Rhino.Geometry.Point3d (coordinates.Value [0], coordinates.Value [1], coordinates.Value [2]), int.MinValue, int.MaxValue);

    return Failure<Rhino.Geometry.Point3d> (state.Position, "A point must have a coordinate consisting of either 2 or 3 numbers.");
  }

  /// <summary>
  /// Try to read a three-dimensional vector from the parser, using any of the
  /// accepted notations.
  /// </summary>
  /// <returns>A successful <see cref="Result{T}" /> containing the vector that was parsed,
  /// or a failure indicating why the parse was unsuccessful.</returns>
  public Result<Vector3d> ReadVector3 ()
  {
    using var state = PositionState;

    // Constructor notation is explicit, but is always avaliable.
    var method = ReadMethod ();
    if (method.Success)
    {
      var name = method.Value.Item1.Text.ToLowerInvariant ();
      if (!CtorVector3.Contains (name))
        return Failure<Rhino.Geometry.Vector3d> (method.Value.Item1.Start, method.Value.Item1.After, $"'{name}' is not a vector constructor.");

      var argsResult = method.Value.Item2.ReadArguments ();
      if (!argsResult.Success)
        return argsResult.WithValue<Rhino.Geometry.Vector3d> (default (Rhino.Geometry.Vector3d));

      return state.Return (ReadVectorArguments (argsResult.Value));
    }

    var text = TextToEnd ().Trim ();

    foreach (var (word, value) in VectorConstants)
    {
      // Vector constants must match all of the remaining trimmed text without regard to case. A
      // constant followed by more text falls through to argument parsing.
      if (string.Equals (text, word, StringComparison.InvariantCultureIgnoreCase))
      {
        Position = BeginningOfTheEnd;
        return state.Return (value, int.MinValue, int.MaxValue);
      }
    }

    var args = ReadArguments ();
    if (!args.Success)
      return args.WithValue<Rhino.Geometry.Vector3d> (default (Rhino.Geometry.Vector3d));

    return state.Return (ReadVectorArguments (args.Value));
  }

  Result<Rhino.Geometry.Vector3d> ReadVectorArguments (Arguments args)
  {
    if (!args.AllPositional)
      return args.Fail<Rhino.Geometry.Vector3d> ("Named arguments are not allowed in vector notation.");

    var qfailure = args.FailArgumentCount<Rhino.Geometry.Vector3d> (2, 3, "vector notation");
    if (qfailure != null)
      return qfailure;

    // Try angle notation first
    if (args [0].TryGet<Angle> (out var azimuth))
    {
      // When the first argument is an angle, polar notation is used. Two arguments are azimuth and
      // radius, in the xy plane. Three are azimuth, altitude and radius. For 90° and radius 2, the
      // vector is (0,2,0).
      if (args.Count == 2)
      {
        if (!args [1].TryGet<double> (out var radius))
          return args.FailArgumentValue<Vector3d> (args [1], "Second argument in polar notation must be a number.");

        return args.Succeed (new Vector3d (radius * Math.Cos (azimuth.Radians), radius * Math.Sin (azimuth.Radians), 0));
      }

      if (args.Count == 3)
      {
        if (!args [1].TryGet<Angle> (out var altitude))
          return args.FailArgumentValue<Vector3d> (args [1], "Second argument in polar notation must be an angle.");

        if (!args [2].TryGet<double> (out var radius))
          return args.FailArgumentValue<Vector3d> (args [2], "Third argument in polar notation must be a number.");

        // Spherical form: the horizontal part is r·cos(altitude), split by the azimuth, and z is
        // r·sin(altitude). For 0°, 90° and radius 1, this gives (0,0,1).
        double px = radius * Math.Cos (altitude.Radians) * Math.Cos (azimuth.Radians);
        double py = radius * Math.Cos (altitude.Radians) * Math.Sin (azimuth.Radians);
        double pz = radius * Math.Sin (altitude.Radians);

        var vector = new Vector3d (px, py, pz);
        return args.Succeed (vector);
      }
    }

    // Then fall back on decimal notation
    if (!args [0].TryGet<double> (out var x))
      return args.FailArgumentValue<Vector3d> (args [0], "First vector argument must be a number or an angle.");

    if (!args [1].TryGet<double> (out var y))
      return args.FailArgumentValue<Vector3d> (args [1], "Second vector argument must be a number.");

    double z0 = 0.0;
    if (args.Count == 3 && !args [2].TryGet<double> (out z0))
      return args.FailArgumentValue<Vector3d> (args [2], "Third vector argument must be a number.");

    return args.Succeed (new Vector3d (x, y, z0));
  }

  /// <summary>
  /// Try to read a plane from the parser, using any of the accepted notations.
  /// </summary>
  /// <param name="cue">Plane to start from when the notation only specifies part of the plane.
  /// If omitted, the world XY plane is used.</param>
  public Result<Plane> ReadPlane (Plane? cue = null)
  {
    using var state = PositionState;

    var constant = ReadPlaneConstant ();
    if (constant.Success)
      return state.Return (constant);

    var method = ReadMethod ();
    if (method.Success)
    {
      var name = method.Value.Item1.Text.ToLowerInvariant ();
      if (!CtorPlane.Contains (name))
        return Failure<Plane> (method.Value.Item1.Start, method.Value.Item1.After, $"'{name}' is not a plane constructor.");

      var argsResult = method.Value.Item2.ReadArguments ();
      if (!argsResult.Success)
        return argsResult.WithValue<Plane> (default (Plane));

      return state.Return (ReadPlaneArguments (cue, argsResult.Value));
    }

    var args = ReadArguments ();
    if (!args.Success)
      return args.WithValue<Plane> (default (Plane));

    return state.Return (ReadPlaneArguments (cue, args.Value));
  }

  Result<Plane> ReadPlaneConstant ()
  {
    using var state = PositionState;
    using var comparison = ComparisonState (StringComparison.InvariantCultureIgnoreCase);

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<Plane> (state.Position, "Expected plane notation.");

    // A leading '-' flips the plane by negating the x and y axes. The normal stays the same, so
    // the result is rotated 180° about z rather than mirrored.
    bool flipped = ConsumeSignNormal () < 0;
    // An optional "world" prefix, with or without a hyphen, is accepted before the two-letter
    // name, as in "world-xy".
    if (AdvancePastWord ("world").Success && this [Position] == '-')
      Advance ();

    foreach (var (word, plane) in PlaneConstants)
    {
      if (AdvancePastWord (word, TrailNonAlphaNum).Success)
      {
        var result = plane;
        if (flipped)
          result = new Plane { Origin = result.Origin, XAxis = -result.XAxis, YAxis = -result.YAxis, ZAxis = result.ZAxis };

        return state.Return (result, int.MinValue, int.MaxValue);
      }
    }

    return Failure<Plane> (state.Position, "Not a recognised plane constant.");
  }

  Result<Plane> ReadPlaneArguments (Plane? cue, Arguments arguments)
  {
    var plane = cue ?? Plane.WorldXY;
    using var state = PositionState;

    // Plane equation notation: Ax + By + Cz + D = 0
    var failure = arguments.FailArgumentSyntax<Plane> (_planeEquationSyntax, false, out var syntax);
    if (failure == null)
    {
      if (!syntax [0].TryGet<double> (out var valueA))
        return arguments.FailArgumentValue<Plane> (syntax [0], "The 'A' value in a plane equation must be a number.");

      if (!syntax [1].TryGet<double> (out var valueB))
        return arguments.FailArgumentValue<Plane> (syntax [1], "The 'B' value in a plane equation must be a number.");

      if (!syntax [2].TryGet<double> (out var valueC))
        return arguments.FailArgumentValue<Plane> (syntax [2], "The 'C' value in a plane equation must be a number.");

      if (!syntax [3].TryGet<double> (out var valueD))
        return arguments.FailArgumentValue<Plane> (syntax [3], "The 'D' value in a plane equation must be a number.");

      plane = new Plane (valueA, valueB, valueC, valueD);
      return state.Return (plane, int.MinValue, int.MaxValue);
    }

    // Origin and axis notation.
    failure = arguments.FailArgumentSyntax<Plane> (_planeAxisSyntax, false, out syntax);
    if (failure != null)
      return failure.WithValue (plane);

    if (syntax [0].TryGet<Point3d> (out var origin))
      plane.Origin = origin;
    else
      return arguments.FailArgumentValue<Plane> (syntax [0], "The plane origin argument must be a point.");

    // Only the origin may be given, in which case the cue plane's axes are kept. If any axis is
    // given, at most two are allowed.
    if (syntax [1] != null || syntax [2] != null || syntax [3] != null)
    {
      if (syntax [1] != null && syntax [2] != null && syntax [3] != null)
        return arguments.FailArgumentName<Plane> (syntax [3], "Only two plane axis directions may be specified.");

      if (syntax [1] != null && syntax [2] != null)
      {
        if (!syntax [1].TryGet<Vector3d> (out var xAxis))
          return arguments.FailArgumentValue<Plane> (syntax [1], "The plane x axis argument must be a vector.");

        if (!syntax [2].TryGet<Vector3d> (out var yAxis))
          return arguments.FailArgumentValue<Plane> (syntax [2], "The plane y axis argument must be a vector.");

        plane = new Plane (plane.Origin, xAxis, yAxis);
      }
      else if (syntax [1] != null && syntax [3] != null)
      {
        if (!syntax [1].TryGet<Vector3d> (out var xAxis))
          return arguments.FailArgumentValue<Plane> (syntax [1], "The plane x axis argument must be a vector.");

        if (!syntax [3].TryGet<Vector3d> (out var zAxis))
          return arguments.FailArgumentValue<Plane> (syntax [3], "The plane z axis argument must be a vector.");

        // With x and z given, y is z × x. For x = (1,0,0) and z = (0,0,1), y = (0,1,0).
        plane = new Plane (plane.Origin, xAxis, Vector3d.CrossProduct (zAxis, xAxis));
      }
      else if (syntax [2] != null && syntax [3] != null)
      {
        if (!syntax [2].TryGet<Vector3d> (out var yAxis))
          return arguments.FailArgumentValue<Plane> (syntax [2], "The plane y axis argument must be a vector.");

        if (!syntax [3].TryGet<Vector3d> (out var zAxis))
          return arguments.FailArgumentValue<Plane> (syntax [3], "The plane z axis argument must be a vector.");

        // With y and z given, x is y × z. For y = (0,1,0) and z = (0,0,1), x = (1,0,0).
        plane = new Plane (plane.Origin, Vector3d.CrossProduct (yAxis, zAxis), yAxis);
      }
      else if (syntax [3] != null)
      {
        if (!syntax [3].TryGet<Vector3d> (out var normal))
          return arguments.FailArgumentValue<Plane> (syntax [3], "The plane z axis argument must be a vector.");

        plane = new Plane (plane.Origin, normal);
      }
      else
        return arguments.Fail<Plane> ("Either two plane axes or the normal direction must be specified.");
    }

    return state.Return (plane, int.MinValue, int.MaxValue);
  }

  public Result<Interval> ReadInterval ()
  {
    using var state = PositionState;
    Parser reader = this;

    var argsResult = AdvancePastParentheses ();
    if (argsResult.Success)
    {
      reader = argsResult.Value!;
      reader.SkipWhitespace ();
    }

    var result = reader.ReadIntervalInternal ();
    return state.Return (result);
  }

  Result<Interval> ReadIntervalInternal ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<Interval> (Position, "Expected interval notation.");

    // Check if an interval constructor is present.
    var method = ReadMethod ();
    if (method.Success)
    {
      string type = method.Value.Item1.Text.ToLowerInvariant ();
      if (!CtorInterval.Contains (type))
        return Failure<Interval> (method.Value.Item1.Start, method.Value.Item1.After, $"'{type}' is not an interval constructor.");

      var defn = method.Value.Item2.ReadArguments ();
      if (!defn.Success)
        return defn.WithValue<Interval> (default (Interval));

      return state.Return (ReadIntervalConstructor (defn.Value));
    }

    // Oh well, we're alone on this journey.
    Result<double> t0 = null!;
    using (TrailingState (false))
      t0 = ReadNumber ();

    if (!t0.Success)
      return t0.WithValue (default (Interval));

    SkipWhitespace ();

    using (ComparisonState (StringComparison.InvariantCultureIgnoreCase))
    {
      // The separator "to " includes its trailing space, so "1 to 5" matches but "1 to5" does not.
      if (!AdvancePastWord ("to ").Success)
        return Failure<Interval> (state.Position, Position, "Intervals must use 'to' as a separator.");
    }

    SkipWhitespace ();

    var t1 = ReadNumber ();
    if (!t1.Success)
      return t1.WithValue (default (Interval));

    return state.Return (new Interval (t0.Value, t1.Value), int.MinValue, int.MaxValue);
  }

  Result<Interval> ReadIntervalConstructor (Arguments args)
  {
    var f0 = args.FailArgumentCount<Interval> (2, 2, "interval notation");
    if (f0 != null)
      return f0;

    if (!args [0].TryGet<double> (out var a0))
      return args.FailArgumentValue<Interval> (args [0], "First interval argument must be a number.");

    if (!args [1].TryGet<double> (out var a1))
      return args.FailArgumentValue<Interval> (args [1], "Second interval argument must be a number.");

    // The named-argument check comes after the values are read, so a bad value is reported before
    // a naming error.
    if (!args.AllPositional)
      return args.Fail<Interval> ("Named arguments are not allowed in interval notation.");

    return args.Succeed (new Interval (a0, a1));
  }

  /// <summary>
  /// Try to read a colour from the parser using as many notations as is feasible.
  /// </summary>
  /// <param name="allowFuzzyMatching">If true, the colour parser will use the colour name with
  /// the closest length match when searching for a colour to return.</param>
  public Result<Colour> ReadColour (bool allowFuzzyMatching = false)
  {
    using var state = PositionState;

    var method = ReadMethod ();
    if (method.Success)
    {
      var result = ReadColourConstructor (method.Value.Item1, method.Value.Item2);
      return state.Return (result);
    }

    var text = ReadColourName (allowFuzzyMatching);
    if (text.Success)
      return state.Return (text);

    return state.Return (ReadColourChannels ());
  }

  Result<Colour> ReadColourName (bool allowFuzzyMatching)
  {
    using var state = PositionState;

    // Colour names may have several words. The text is shortened one word at a time from the right
    // until a name is recognised, and Position moves past only the recognised part.
    var text = TextToEnd ().TrimEnd (' ');
    while (true)
    {
      // Any result other than None counts as a hit. When fuzzy matching is on, a close
      // name is enough.
      if (ColourConversions.TryParseNamedColour (text, out var colour, allowFuzzyMatching, true) != ColourParseSource.None)
      {
        Position += text.Length;
        return state.Return (Colour.FromEto (colour), int.MinValue, int.MaxValue);
      }

      var breakAt = text.LastIndexOf (' ');
      if (breakAt < 0)
        break;

      text = text.Substring (0, breakAt).TrimEnd (' ');
    }

    return Failure<Colour> (state.Position, "Not a known colour description.");
  }

  Result<Colour> ReadColourConstructor (Parser nameParser, Parser argumentParser)
  {
    var name = nameParser.Text.ToLowerInvariant ();

    // Not all of these have equivalent constructors, but they are known colour models.
    switch (name)
    {
      case "col":
      case "rgb":
      case "cmy":
      case "hsv":
      case "hsl":
      case "hsp":
      case "xyz":
      case "lab":
      case "yxy":
      case "color":
      case "colour":
      case "linrgb":
      case "srgb":
      case "lrgb":
      case "cmyk":
      case "linearrgb":
        var parseResult = argumentParser.ReadArguments ();
        if (!parseResult.Success)
          return parseResult.WithValue<Colour> (null);

        var args = parseResult.Value;
        if (!args.AllPositional)
          return args.FailNamedArgument<Colour> ("Named arguments are not supported in this notation.");

        // The constructor name is put in front as the first argument. The unnamed reader then sees
        // it as the colour space word.
        args = args.Insert (0, new Argument (null, nameParser));

        return ReadColourArgumentsUnnamed (args);
    }

    return Result<Colour>.Fail ("Unknown colour model.", nameParser.Underlying, nameParser.Start, nameParser.After);
  }

  Result<Colour> ReadColourChannels ()
  {
    using var state = PositionState;

    var parsedArgs = ReadArguments ();

    if (parsedArgs.Success)
    {
      if (ConsiderTrailing && !AtEndIgnoringWhitespace)
        return TrailingFailure<Colour> ();
    }
    else
      return parsedArgs.WithValue<Colour> (null);

    var reader = parsedArgs.Value;

    if (reader.Count < 3)
      return Failure<Colour> (parsedArgs.Start, parsedArgs.After, "Colour channel notation requires at least three values.");

    Result<Colour> result;

    if (reader.AllNamed)
      result = ReadColourArgumentsNamed (reader);
    else if (reader.AllPositional)
      result = ReadColourArgumentsUnnamed (reader);
    else
      return Failure<Colour> (parsedArgs.Start, parsedArgs.After, "Mixed named and unnamed arguments aren't allowed in colour channel notation.");

    return state.Return (result);
  }

  Result<Colour> ReadColourArgumentsUnnamed (Arguments arguments)
  {
    // At least three arguments are needed for any channel form.
    if (arguments.Count < 3)
      return arguments.Fail<Colour> ("Colour notation requires at least three arguments.");

    int from = arguments [0].Parser.Start;
    int finish = arguments [arguments.Count - 1].Parser.After;

    // Will try to interpret the first item as a number to find out if this is an RGB notation.
    if (arguments [0].TryGet<double> (out var r))
    {
      // This is regular RGB notation, so the last value parsed should be the red value.
      if (!arguments [1].TryGet<double> (out var g))
        return arguments.FailArgumentValue<Colour> (arguments [1], "The green argument needs to be a numeric value.");

      if (!arguments [2].TryGet<double> (out var b))
        return arguments.FailArgumentValue<Colour> (arguments [2], "The blue argument needs to be a numeric value.");

      double alpha = 1.0;
      if (arguments.Count == 4)
      {
        var a0 = arguments [3].Parser.ReadNumber ();
        if (a0.Success)
          alpha = a0.Value;
        else
          return arguments.FailArgumentValue<Colour> (arguments [3], "The alpha argument needs to be a numeric value.");
      }
      else if (arguments.Count > 4)
        return arguments.Fail<Colour> ("Colour notation may consist of no more than four arguments.");

      return Success (from, finish, Colour.FromRgb (r, g, b, ((float) alpha.Clip (0.0, 1.0))));
    }

    if (!arguments [0].TryGet<string> (out var spaceName))
      return arguments.FailArgumentValue<Colour> (arguments [0], "Colour notation requires that the first argument identifies the colour space.");

    spaceName = spaceName.Trim ().ToLowerInvariant ();

    // For named spaces, the count includes the space name: 4 or 5 arguments, or up to 6 for CMYK.
    var countFailure = arguments.FailArgumentCount<Colour> (4, spaceName == "cmyk" ? 6 : 5, "colour notation");
    if (countFailure != null)
      return countFailure;

    #region local functions

    bool TryClip (int index, out double value, double min = 0.0, double max = double.MaxValue)
    {
      if (arguments [index].TryGet<double> (out value))
      {
        value = value.Clip (min, max);
        return true;
      }

      return false;
    }

    bool TryAngle (int index, out Angle value)
    {
      if (arguments [index].TryGet<Angle> (out value))
        return true;

      // A bare number used for a hue is taken as degrees.
      if (arguments [index].TryGet<double> (out var degrees))
      {
        value = Angle.FromDegrees (degrees);
        return true;
      }

      value = default;
      return false;
    }

    bool Try255 (int index, out int alpha)
    {
      alpha = 255;
      if (index >= arguments.Count)
        return true;

      if (arguments [index].TryGet<double> (out var d))
      {
        // sRGB alpha uses the 0 to 255 scale and is cut to an integer. The result is later divided
        // by 255.
        alpha = (int) d.Clip (0, 255);
        return true;
      }

      return false;
    }

    bool TryAlpha (int index, out float alpha)
    {
      alpha = 1.0f;
      if (index >= arguments.Count)
        return true;

      var result = arguments [index].Parser.ReadNumber ();
      if (result.Success)
      {
        alpha = (float) result.Value.Clip (0.0, 1.0);
        return true;
      }

      return false;
    }

    Result<Colour> Fail (int index, string name)
    {
      return arguments.FailArgumentValue<Colour> (arguments [index], $"The '{name}' channel in colour notation must be a numeric value.");
    }

    Result<Colour> FailAngle (int index, string name)
    {
      return arguments.FailArgumentValue<Colour> (arguments [index], $"The '{name}' channel in colour notation must be an angle value.");
    }
    #endregion

    switch (spaceName)
    {
      case "rgb":
      case "col":
      case "color":
      case "colour":
        if (!TryClip (1, out var red, 0, 1)) return Fail (1, "red");
        if (!TryClip (2, out var green, 0, 1)) return Fail (2, "green");
        if (!TryClip (3, out var blue, 0, 1)) return Fail (3, "blue");
        if (!TryAlpha (4, out var alpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromRgb (red, green, blue, alpha));

      case "linear":
      case "linrgb":
        if (!TryClip (1, out var linRed, 0, 1)) return Fail (1, "red");
        if (!TryClip (2, out var linGreen, 0, 1)) return Fail (2, "green");
        if (!TryClip (3, out var linBlue, 0, 1)) return Fail (3, "blue");
        if (!TryAlpha (4, out var linAlpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromRgbLinear (linRed, linGreen, linBlue, linAlpha));

      case "srgb":
        if (!TryClip (1, out var sRGBred, 0, 255)) return Fail (1, "red");
        if (!TryClip (2, out var sRGBgreen, 0, 255)) return Fail (2, "green");
        if (!TryClip (3, out var sRGBblue, 0, 255)) return Fail (3, "blue");
        if (!Try255 (4, out var sRGBalpha)) return Fail (4, "alpha");

        // sRGB channels are given from 0 to 255 and scaled to 0 to 1. For example, 255,128,0
        // becomes 1, 0.502, 0.
        return Success (from, finish, Colour.FromRgb (sRGBred / 255.0, sRGBgreen / 255.0, sRGBblue / 255.0, sRGBalpha / 255f));

      case "hsv":
        if (!TryAngle (1, out var hsvHue)) return FailAngle (1, "hue");
        if (!TryClip (2, out var hsvSaturation, 0, 1)) return Fail (2, "saturation");
        if (!TryClip (3, out var hsvValue, 0, 1)) return Fail (3, "value");
        if (!TryAlpha (4, out var hsvAlpha)) return Fail (4, "alpha");

        // Hues are reduced into a single turn before converting, so 400° acts as 40°.
        return Success (from, finish, Colour.FromHsv (hsvHue.Reduced.Degrees, hsvSaturation, hsvValue, hsvAlpha));

      case "hsl":
        if (!TryAngle (1, out var hslHue)) return FailAngle (1, "hue");
        if (!TryClip (2, out var hslSaturation, 0, 1)) return Fail (2, "saturation");
        if (!TryClip (3, out var hslLuminance, 0, 1)) return Fail (3, "luminance");
        if (!TryAlpha (4, out var hslAlpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromHsl (hslHue.Reduced.Degrees, hslSaturation, hslLuminance, hslAlpha));

      case "hsp":
        if (!TryAngle (1, out var hspHue)) return FailAngle (1, "hue");
        if (!TryClip (2, out var hspSaturation, 0, 1)) return Fail (2, "saturation");
        if (!TryClip (3, out var hspLuminance, 0, 1)) return Fail (3, "perceived luminance");
        if (!TryAlpha (4, out var hspAlpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromHsp (hspHue.Reduced.Degrees, hspSaturation, hspLuminance, hspAlpha));

      case "cmy":
        if (!TryClip (1, out var cmyCyan, 0, 1)) return Fail (1, "cyan");
        if (!TryClip (2, out var cmyMagenta, 0, 1)) return Fail (2, "magenta");
        if (!TryClip (3, out var cmyYellow, 0, 1)) return Fail (3, "yellow");
        if (!TryAlpha (4, out var cmyAlpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromCmy (cmyCyan, cmyMagenta, cmyYellow, cmyAlpha));

      case "cmyk":
        if (!TryClip (1, out var cmykCyan, 0, 1)) return Fail (1, "cyan");
        if (!TryClip (2, out var cmykMagenta, 0, 1)) return Fail (2, "magenta");
        if (!TryClip (3, out var cmykYellow, 0, 1)) return Fail (3, "yellow");
        if (!TryClip (4, out var cmykKey, 0, 1)) return Fail (4, "key");
        if (!TryAlpha (5, out var cmykAlpha)) return Fail (5, "alpha");

        return Success (from, finish, Colour.FromCmyk (cmykCyan, cmykMagenta, cmykYellow, cmykKey, cmykAlpha));

      case "lab":
        if (!TryClip (1, out var labL, 0, 100)) return Fail (1, "luminance");
        if (!TryClip (2, out var labA, -200, 200)) return Fail (2, "red-green");
        if (!TryClip (3, out var labB, -200, 200)) return Fail (3, "blue-yellow");
        if (!TryAlpha (4, out var labAlpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromLab (labL, labA, labB, labAlpha));

      case "xyz":
        if (!TryClip (1, out var xyzX, 0, 100)) return Fail (1, "x");
        if (!TryClip (2, out var xyzY, 0, 100)) return Fail (2, "y");
        if (!TryClip (3, out var xyzZ, 0, 100)) return Fail (3, "z");
        if (!TryAlpha (4, out var xyzAlpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromXyz (xyzX, xyzY, xyzZ, xyzAlpha));

      case "yxy":
        if (!TryClip (1, out var yxyY)) return Fail (1, "Y");
        if (!TryClip (2, out var yxyx, 0, 1)) return Fail (2, "x");
        if (!TryClip (3, out var yxyy, 0, 1)) return Fail (3, "y");
        if (!TryAlpha (4, out var yxyAlpha)) return Fail (4, "alpha");

        return Success (from, finish, Colour.FromYxy (yxyY, yxyx, yxyy, yxyAlpha));

      default:
        return arguments.FailArgumentValue<Colour> (arguments [0], "This is not a known colour space.");
    }
  }

  enum Channel
  {
    R,
    G,
    B,
    H,
    S,
    V,
    L,
    P,
    C,
    M,
    Y,
    K,
    X,
    Z,
    A,
  }

  Result<Colour> ReadColourArgumentsNamed (Arguments arguments)
  {
    int from = arguments [0].Parser.Start;
    int finish = arguments [arguments.Count - 1].Parser.After;
    var args = arguments.ToArray ();

    #region local functions

    // Get a value indicating whether or not an argument name equals any of the listed names,
    // ignoring case and culture-specific characteristics.
    bool ArgumentNameEquals (int index, string [] names)
    {
      foreach (string name in names)
      {
        if (string.Equals (args [index].Name, name, StringComparison.InvariantCultureIgnoreCase))
          return true;
      }
      return false;
    }

    // Helper function that imparts some brevity.
    Result<Colour>? ReadColourArgumentsNamedCore (int i, out Channel c, out double v)
    {
      var ai = arguments [i];

      if (ArgumentNameEquals (i, new string [] { "h", "h*", "hue" }))
      {
        // We are allowing an angle where only decimals were allowed with unnamed
        // arguments. This is because it's impossible to mistake an angle for a
        // value in that particular channel.
        if (ai.TryGet<Angle> (out var hg))
        {
          v = hg.Reduced.Degrees;
          c = Channel.H;
          return null;
        }

        if (ai.TryGet<double> (out v))
        {
          // A named numeric hue is wrapped into 0 to 360.
          v = Maths.Wrap (v, 0, 360);
          c = Channel.H;
          return null;
        }

        c = Channel.R;
        v = 0.0;
        return arguments.FailArgumentValue<Colour> (ai, $"Colour channel must be an angle value.");
      }

      if (!ai.TryGet<double> (out v))
      {
        c = Channel.R;
        v = 0.0;
        return arguments.FailArgumentValue<Colour> (ai, $"Colour channel must be a numeric value.");
      }

      if (ArgumentNameEquals (i, new string [] { "r", "red" }))
        c = Channel.R;
      else if (ArgumentNameEquals (i, new string [] { "g", "green" }))
        c = Channel.G;
      else if (ArgumentNameEquals (i, new string [] { "b", "blue", "b*" }))
        c = Channel.B;
      else if (ArgumentNameEquals (i, new string [] { "s", "sat", "saturation" }))
        c = Channel.S;
      else if (ArgumentNameEquals (i, new string [] { "v", "val", "value" }))
        c = Channel.V;
      else if (ArgumentNameEquals (i, new string [] { "l", "l*", "lum", "luminance", "lightness" }))
        c = Channel.L;
      else if (ArgumentNameEquals (i, new string [] { "p" }))
        c = Channel.P;
      else if (ArgumentNameEquals (i, new string [] { "c", "cyan" }))
        c = Channel.C;
      else if (ArgumentNameEquals (i, new string [] { "m", "magenta" }))
        c = Channel.M;
      else if (ArgumentNameEquals (i, new string [] { "y", "yellow", "yimber" }))
        c = Channel.Y;
      else if (ArgumentNameEquals (i, new string [] { "k", "key", "black" }))
        c = Channel.K;
      else if (ArgumentNameEquals (i, new string [] { "x", "xarvine" }))
        c = Channel.X;
      else if (ArgumentNameEquals (i, new string [] { "z", "zorn" }))
        c = Channel.Z;
      else if (ArgumentNameEquals (i, new string [] { "a", "a*" }))
        c = Channel.A;
      else
      {
        c = Channel.X;
        return arguments.FailArgumentName<Colour> (ai, $"Unknown colour channel name.");
      }

      return null;
    }
    #endregion

    float alpha = 1.0f;
    // A trailing argument named alpha is removed before channel checks, so the channel count rules
    // below apply to colour channels only.
    if (args.Length > 3)
    {
      int last = args.Length - 1;
      if (ArgumentNameEquals (last, new string [] { "a", "alpha" }))
      {
        var ai = args.Last ();
        var an = ai.Parser.ReadNumber ();
        if (!an.Success)
          return arguments.FailArgumentValue<Colour> (ai, $"Colour alpha must be a numeric value.");

        args = args.RemoveAt (args.Length - 1);
        alpha = (float) an.Value.Clip (0, 1);
      }
    }

    var q = ReadColourArgumentsNamedCore (0, out var channel0, out var value0);
    if (q != null)
      return q;

    var q1 = ReadColourArgumentsNamedCore (1, out var channel1, out var value1);
    if (q1 != null)
      return q1;

    var q2 = ReadColourArgumentsNamedCore (2, out var channel2, out var value2);
    if (q2 != null)
      return q2;

    // The first channel decides the model. The second and third must follow its fixed order:
    // r,g,b; h,s then l, v or p; c,m,y with an optional k; x,y,z; l,a,b.
    switch (channel0)
    {
      case Channel.R:
        if (channel1 != Channel.G)
          return arguments.FailArgumentName<Colour> (arguments [1], $"The second channel in RGB notation must be named 'g' for green.");

        if (channel2 != Channel.B)
          return arguments.FailArgumentName<Colour> (arguments [2], $"The third channel in RGB notation must be named 'b' for blue.");

        if (args.Length > 3)
          return arguments.FailArgumentName<Colour> (args.Last (), $"RGB notation must contain exactly 3 colour channels.");

        return Success (from, finish, Colour.FromRgb (value0.Clip (0, 1), value1.Clip (0, 1), value2.Clip (0, 1), alpha));

      case Channel.H:
        if (channel1 != Channel.S)
          return arguments.FailArgumentName<Colour> (arguments [1], $"The second channel in hue-colour notations must be named 's' for saturation.");

        if (channel2 == Channel.L)
        {
          if (args.Length > 3)
            return arguments.FailArgumentName<Colour> (args.Last (), $"HSL notation must contain exactly 3 colour channels.");

          return Success (from, finish, Colour.FromHsl (value0, value1.Clip (0, 1), value2.Clip (0, 1), alpha));
        }

        if (channel2 == Channel.V)
        {
          if (args.Length > 3)
            return arguments.FailArgumentName<Colour> (args.Last (), $"HSV notation must contain exactly 3 colour channels.");

          return Success (from, finish, Colour.FromHsv (value0, value1.Clip (0, 1), value2.Clip (0, 1), alpha));
        }

        if (channel2 == Channel.P)
        {
          if (args.Length > 3)
            return arguments.FailArgumentName<Colour> (args.Last (), $"H*SP notation must contain exactly 3 colour channels.");

          return Success (from, finish, Colour.FromHsp (value0, value1.Clip (0, 1), value2.Clip (0, 1), alpha));
        }

        return arguments.FailArgumentName<Colour> (arguments [2], $"The third channel in hue-colour notations must be either 'l', 'v', or 'p'.");

      case Channel.C:
        if (channel1 != Channel.M)
          return arguments.FailArgumentName<Colour> (arguments [1], $"The second channel in CMY notation must be named 'm' for magenta.");

        if (channel2 != Channel.Y)
          return arguments.FailArgumentName<Colour> (arguments [2], $"The third channel in CMY notation must be named 'y' for yellow.");

        if (args.Length == 3)
          return Success (from, finish, Colour.FromCmy (value0.Clip (0, 1), value1.Clip (0, 1), value2.Clip (0, 1), alpha));

        if (args.Length == 4)
        {
          var q3 = ReadColourArgumentsNamedCore (3, out var channel3, out var value3);
          if (q3 != null)
            return q3;

          if (channel3 != Channel.K)
            return arguments.FailArgumentName<Colour> (arguments [3], $"The fourth channel in CMYK notation must be named 'k' for key.");

          return Success (from, finish, Colour.FromCmyk (value0.Clip (0, 1), value1.Clip (0, 1), value2.Clip (0, 1), value3.Clip (0, 1), alpha));
        }

        return arguments.FailArgumentName<Colour> (args.Last (), $"CMY/CMYK notation must contain either 3 or 4 colour channels.");

      case Channel.X:
        if (channel1 != Channel.Y)
          return arguments.FailArgumentName<Colour> (arguments [1], $"The second channel in XYZ notation must be named 'y' for yimber.");

        if (channel2 != Channel.Z)
          return arguments.FailArgumentName<Colour> (arguments [2], $"The third channel in XYZ notation must be named 'z' for zorn.");

        if (args.Length > 3)
          return arguments.FailArgumentName<Colour> (args.Last (), $"XYZ notation must contain exactly 3 colour channels.");

        return Success (from, finish, Colour.FromXyz (value0.Clip (0, 100), value1.Clip (0, 100), value2.Clip (0, 100), alpha));

      case Channel.L:
        if (channel1 != Channel.A)
          return arguments.FailArgumentName<Colour> (arguments [1], $"The second channel in L*a*b* notation must be named 'a'.");

        if (channel2 != Channel.B)
          return arguments.FailArgumentName<Colour> (arguments [2], $"The third channel in L*a*b* notation must be named 'b'.");

        if (args.Length > 3)
          return arguments.FailArgumentName<Colour> (args.Last (), $"L*a*b* notation must contain exactly 3 colour channels.");

        return Success (from, finish, Colour.FromLab (value0.Clip (0, 100), value1.Clip (-200, 200), value2.Clip (-200, 200), alpha));
    }

    return arguments.FailArgumentName<Colour> (arguments [0], $"The first channel in colour notations must be either 'r' for red, 'h' for hue, 'c' for cyan, 'x' for xarvine or 'L' for luminance.");
  }

  /// <summary>
  /// Try to read a gradient from the current parser.
  /// </summary>
  public Result<Gradient> ReadGradient ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<Gradient> (state.Position, "Expected gradient notation.");

    // If there's an argument list, only search that.
    var argsResult = AdvancePastParentheses ();
    if (argsResult.Success)
    {
      if (ConsiderTrailing && !AtEndIgnoringWhitespace)
        return TrailingFailure<Gradient> ();

      // Don't advance on failure, but do on success
      var result = argsResult.Value!.ReadGradientInternal ();
      if (result.Success)
        state.Forget ();

      return result;
    }

    // Otherwise parse everything from current position to 'After'
    return state.Return (ReadGradientInternal ());
  }

  Result<Gradient> ReadGradientInternal ()
  {
    using var state = PositionState;
    // Standard gradient names are tried first, using all the remaining text.
    if (StandardGradients.TryParseStandardGradient (TextToEnd (), out var gradient))
    {
      Position = BeginningOfTheEnd;
      return state.Return (gradient, int.MinValue, int.MaxValue);
    }

    var argsResult = ReadArguments ();
    if (!argsResult.Success)
      return argsResult.WithValue<Gradient> (null);

    return state.Return (ReadGradientInternal (argsResult.Value));
  }

  internal static Result<Gradient> ReadGradientInternal (Arguments args)
  {
    var setPrimarySpace = (false, Space3.Rgb);
    var setPrimaryProgression = (false, Progression.Linear);
    var grips = new List<GradientGrip> ();

    foreach (var item in args)
    {
      // Unnamed arguments pick a colour space or an interpolation, at most one of each. Named
      // arguments are grips: the name is the position and the value is the colour, as in "0:red,
      // 1:blue".
      if (string.IsNullOrEmpty (item.Name))
      {
        // Space arguments 
        Space3 space = setPrimarySpace.Item2;
        Progression progression = setPrimaryProgression.Item2;
        bool isProgression = false;

        switch (item.Parser.Text.ToLowerInvariant ())
        {
          case "rgb":
          case "srgb":
            space = Space3.Rgb;
            break;

          case "lrgb":
          case "linrgb":
            space = Space3.RgbLinear;
            break;

          case "cmy":
          case "cmyk":
            space = Space3.Cmy;
            break;

          case "hsv":
            space = Space3.Hsv;
            break;

          case "hsl":
            space = Space3.Hsl;
            break;

          case "hsp":
            space = Space3.Hsp;
            break;

          case "xyz":
            space = Space3.Xyz;
            break;

          case "lab":
          case "l*a*b*":
            space = Space3.Lab;
            break;

          case "yxy":
            space = Space3.Yxy;
            break;

          case "direct":
          case "immediate":
            progression = Progression.Immediate;
            isProgression = true;
            break;

          case "nearest":
            progression = Progression.Nearest;
            isProgression = true;
            break;

          case "linear":
            progression = Progression.Linear;
            isProgression = true;
            break;

          case "smooth":
            progression = Progression.Smooth;
            isProgression = true;
            break;

          case "cubic":
            progression = Progression.Cubic;
            isProgression = true;
            break;

          case "cyclic":
          case "cyclical":
            progression = Progression.Cyclic;
            isProgression = true;
            break;

          case "global":
          case "gaussian":
            progression = Progression.Gaussian;
            isProgression = true;
            break;

          default:
            return args.FailArgumentValue<Gradient> (item, "Invalid argument in gradient notation.");
        }

        if (!isProgression)
        {
          if (setPrimarySpace.Item1)
            return args.FailArgumentValue<Gradient> (item, "Only one colour space argument is allowed per gradient.");

          setPrimarySpace = (true, space);
          continue;
        }

        if (setPrimaryProgression.Item1)
          return args.FailArgumentValue<Gradient> (item, "Only one interpolation argument is allowed per gradient.");

        setPrimaryProgression = (true, progression);
      }
      else
      {
        // Colour grips here - first parse as position to try and find the correct position.
        var parsePos = new Parser (item.Name);

        var posResult = parsePos.ReadNumber ();
        if (!posResult.Success)
          return posResult.WithValue<Gradient> (null);

        var colorReader = item.Parser.TryParse<Colour> ();
        if (!colorReader.Success)
          return colorReader.WithValue<Gradient> (null);

        if (colorReader.Value == null)
          return args.FailArgumentValue<Gradient> (item, "Gradient grip arguments must have a valid colour.");

        grips.Add (new GradientGrip (posResult.Value, colorReader.Value));
      }
    }

    if (grips.Count == 0)
      return args.Fail<Gradient> ("At least a single grip is required.");

    // Interpolation defaults to linear and the colour space to RGB when the gradient doesn't name
    // them.
    var result = new GripGradient (setPrimaryProgression.Item2, setPrimarySpace.Item2, grips.ToArray ());
    return args.Succeed<Gradient> (result);
  }

  /// <summary>
  /// Try to read a function definition in infix notation.
  /// </summary>
  public Result<Function> ReadFunction ()
  {
    int s0 = Position;
    var s1 = BeginningOfTheEnd;

    if (AtEndIgnoringWhitespace)
      return Failure<Function> (Position, "Expected function notation.");

    bool hasXVariable = false;
    for (int i = s0; i < s1; i++)
    {
      // An 'x' counts as a variable when at least one of its neighbours is not a letter or digit.
      // The 'x' in "exp" does not count, but "2x" does.
      if (this [i] == 'x')
      {
        if (!char.IsLetterOrDigit (this [i - 1]) || !char.IsLetterOrDigit (this [i + 1]))
        {
          hasXVariable = true;
          break;
        }
      }
    }

    if (!hasXVariable)
      return Failure<Function> (s0, After, "Function notation requires an 'x' variable.");

    var candidate = TextToEnd ();

    try
    {
      // The MathNet infix parse is tried first, and only expressions that ToFunction can fully
      // translate are accepted. Anything else goes to the general expression engine.
      if (Infix.TryParse (candidate)?.Value is Expression expression)
      {
        if (ToFunction (expression) is Function lamb)
        {
          Position = s1;
          return Success (s0, lamb);
        }
      }
    }
    catch
    {
      // This will fail if there were unsupported expressions.
    }

    // We could not parse candidate as an almighty MathNet generic expression, so
    // we need to try and create default expression instead.
    var exp = Grasshopper2.Expressions.Expression.TryCreate (candidate);
    if (exp != null)
    {
      foreach (var v in exp.Undeclareds)
      {
        // The general engine only allows x as an undeclared name.
        if (!string.Equals (v, "x"))
          return Failure<Function> (s0, "Function notation only allows 'x' variables.");
      }

      var func = new ExpressionFunction (exp, Array.Empty<(string, Function)> ());
      Position = s1;
      return Success<Function> (s0, func);
    }

    return Failure<Function> (s0, s1, "Invalid function notation.");
  }

  static Function? ToFunction (Expression expression)
  {
    bool IsJustX (Expression underlying)
    {
      return
        underlying is Expression.Identifier i &&
        string.Equals (i.Item.Item.Trim (), "x", StringComparison.Ordinal);
    }

    if (IsJustX (expression))
      return new IdentityFunction ();

    switch (expression)
    {
      case Expression.Identifier id:
        switch (id.Item.Item.Trim ().ToLowerInvariant ())
        {
          case "e":
            return new ScalarFunction (Math.E);

          case "pi":
          case "π":
            return new ScalarFunction (Math.PI);

          default:
            return null;
        }

      case Expression.Constant c:
        if (c.Item.IsE)
          return new ScalarFunction (Math.E);
        else if (c.Item.IsPi)
          return new ScalarFunction ((double) Math.PI);

        return null;

      case Expression.Number n:
        return new ScalarFunction ((double) n.Item);

      case Expression.Approximation a:
        if (a.Item.IsReal)
          return new ScalarFunction (a.Item.RealValue);

        return null;

      // Only two-term sums and products are translated. Any other shape returns null, which sends
      // the text to the fallback engine.
      case Expression.Sum summation:
        if (summation.Item.Length == 2)
        {
          var left = ToFunction (summation.Item [0]);
          var right = ToFunction (summation.Item [1]);
          if (left != null && right != null)
            return new AdditionFunction (left, right);
        }

        return null;

      case Expression.Product summation:
        if (summation.Item.Length == 2)
        {
          var left = ToFunction (summation.Item [0]);
          var right = ToFunction (summation.Item [1]);
          if (left != null && right != null)
            return new MultiplicationFunction (left, right);
        }

        return null;

      case Expression.Power power:
        var fbase = ToFunction (power.Item1);
        if (fbase == null)
          return null;

        var fexp = ToFunction (power.Item2);
        // Exponents must reduce to a scalar. -1 becomes a reciprocal, 0 becomes the constant 1,
        // and 1 returns the base unchanged.
        if (fexp is ScalarFunction constexp)
        {
          if (constexp.A == -1)
            return new DivisionFunction (1, fbase);
          else if (constexp.A == 0)
            return new ScalarFunction (1.0);
          else if (constexp.A == 1.0)
            return fbase;

          return new ExponentiationFunction (fbase, fexp);
        }

        return null;

      case Expression.Function f:
        if (f.Item1.IsAbs)
        {
          var afunc = ToFunction (f.Item2);
          if (afunc != null)
            return new AbsoluteFunction (afunc, 0);
        }
        else if (f.Item1.IsSin)
        {
          if (IsJustX (f.Item2))
            return new SineFunction ();

          var sinnx = ToFunction (f.Item2);
          if (sinnx != null)
            return new ChainFunction (new SineFunction (), sinnx);
        }
        else if (f.Item1.IsCos)
        {
          if (IsJustX (f.Item2))
            return new CosineFunction ();

          var cosnx = ToFunction (f.Item2);
          if (cosnx != null)
            return new ChainFunction (new CosineFunction (), cosnx);
        }
        break;
    }

    return null;
  }
  #endregion

  #region Methods - Auxiliary methods

  public Result<Parser []> ReadList (char separator = ',')
  {
    var accountant = new BlockAccountant ();
    var fragments = new List<Parser> ();

    // Each fragment is trimmed of inline whitespace at both ends. If trimming crosses over, which
    // happens for a blank item, a zero-length parser is placed midway so the item still exists and
    // keeps a location.
    void AddFragment (int f0, int f1)
    {
      f1 = Math.Min (f1, After);

      f0 = AdvancePastWhitespace (f0);
      f1 = RetreatPastWhitespace (f1 - 1) + 1;

      if (f1 < f0)
      {
        fragments.Add (new Parser (Underlying, (f0 + f1) / 2, 0, ConsiderTrailing));
        return;
      }

      fragments.Add (new Parser (Underlying, f0, f1 - f0, ConsiderTrailing));
    }

    using var state = PositionState;
    int from = Position;
    while (!AtEnd)
    {
      // Separators only split at depth zero and only after at least one character. A leading comma
      // or a doubled comma is therefore taken into the next fragment rather than producing an
      // empty one.
      if (this [Position] == separator && !accountant.InAny && from < Position)
      {
        AddFragment (from, Position);
        Position++;
        from = Position;
      }
      else
      {
        accountant.Update (this);
        Position++;
      }
    }

    if (accountant.InLiteral)
      return Failure<Parser []> (accountant.UnmatchedLiteralQuoteIndex, After, "Unterminated text literal.");

    if (accountant.InBrackets)
      return Failure<Parser []> (accountant.UnmatchedBracketIndex, accountant.UnmatchedBracketIndex, "Failed bracket closure.");

    // The text after the last separator becomes the last fragment. This always runs, so a list
    // without separators gives one fragment.
    AddFragment (from, Position);

    if (fragments.Count == 0)
      return Failure<Parser []> (state.Position, Position, "Empty list.");

    state.Forget ();
    return Success (state.Position, Position, fragments.ToArray ());
  }

  /// <summary>
  /// Try to read numeric range notation, which uses double dots or ellipses.
  /// </summary>
  public Result<NumericRange []> ReadNumericRange ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    if (AtEndIgnoringWhitespace)
      return Failure<NumericRange []> (state.Position, "Numeric ranges must start with a number.");

    var text = TextToEnd ();
    if (text.Contains ("..") || text.Contains ("…"))
    {
      try
      {
        var ranges = RangeNotation.ParseRangeExpression (text);
        if (!ArrayEx.IsNullOrEmpty (ranges))
        {
          // A range expression always takes all the remaining text.
          Position = After;
          state.Forget ();
          return Success (state.Position, ranges);
        }
      }
      catch (Exception x)
      {
        return Failure<NumericRange []> (Position, After, x.Message);
      }
    }

    return Failure<NumericRange []> (Position, After, "Range notation must contain double dots or ellipses.");
  }

  Result<(Parser, Parser)> _cachedMethod = null!;
  int _cachedMethodPosition = -1;
  int _cachedAfterPosition = -1;

  /// <summary>
  /// Try to read method notation, i.e. a name followed by a list of arguments in parentheses.
  /// The result contains a parser for the name and a parser for the arguments.
  /// </summary>
  public Result<(Parser, Parser)> ReadMethod ()
  {
    using var state = PositionState;

    if (AutoSkipWhitespace)
      SkipWhitespace ();

    int start = Position;
    // Results are cached by start index, so the several readers that try method notation at the
    // same spot (point, vector, plane, interval, colour) parse the name and the argument block
    // only once. On a hit, the parser jumps to the stored end index, and both cached sub-parsers
    // are rewound to their own Start so earlier reads of them don't carry over.
    if (start == _cachedMethodPosition)
    {
      state.Forget ();
      Position = _cachedAfterPosition;

      if (_cachedMethod.Value.Item1 != null)
        _cachedMethod.Value.Item1.Position = _cachedMethod.Value.Item1.Start;

      if (_cachedMethod.Value.Item2 != null)
        _cachedMethod.Value.Item2.Position = _cachedMethod.Value.Item2.Start;

      return _cachedMethod;
    }

    // The cache key is set before parsing begins, and every exit below, failure or success, stores
    // its result and end index. A second call at the same start then replays a failure as well as
    // a success.
    _cachedMethodPosition = start;
    _cachedAfterPosition = start;

    var name = AdvanceToCharacter ('(');
    if (!name.Success)
    {
      var nameFailure = Failure<(Parser, Parser)> (name.Start, name.After, name.Error);
      _cachedAfterPosition = Position;
      _cachedMethod = nameFailure;
      return nameFailure;
    }

    if (!Prose.IsVariableName (name.Text.Trim (), out var error))
    {
      var variableFailure = Failure<(Parser, Parser)> (name.Start, name.After, error);
      _cachedAfterPosition = Position;
      _cachedMethod = variableFailure;
      return variableFailure;
    }

    var arguments = AdvancePastParentheses ();
    if (!arguments.Success)
    {
      var argumentsFailure = Failure<(Parser, Parser)> (arguments.Start, arguments.After, arguments.Error);
      _cachedAfterPosition = Position;
      _cachedMethod = argumentsFailure;
      return argumentsFailure;
    }

    // The reported span runs from the name start to one past the inner argument text, which covers
    // the closing parenthesis. For "pt(1,2)" starting at 0, the inner parser's After is 6, so the
    // span is 0 to 7.
    var result = Success (start, arguments.Value!.After + 1, (name.Value!, arguments.Value));
    _cachedMethod = result;
    // The cached end index is taken after AdvancePastParentheses has moved past ')'. This is where
    // a cache hit resumes reading.
    _cachedAfterPosition = Position;
    return state.Return (result);
  }

  /// <summary>
  /// Read a list of optionally named arguments, which may be enclosed in parentheses.
  /// </summary>
  public Result<Arguments> ReadArguments (char nameValueDivider = ':', char argumentSeparator = ',', char argumentFallback = ' ')
  {
    if (AtEndIgnoringWhitespace)
      return Failure<Arguments> (Position, After, "Expected list of arguments.");

    using var state = PositionState;
    Parser reader = this;

    var enclosed = AdvancePastParentheses ();
    if (enclosed.Success)
    {
      reader = enclosed.Value!;
      // Empty parentheses fail before any splitting takes place.
      if (reader.Start >= reader.After)
        return Failure<Arguments> (reader.Start, reader.After, "Empty argument list.");

      reader.SkipWhitespace ();
    }

    var result = reader.ReadArgumentsInsideBrackets (nameValueDivider, argumentSeparator, argumentFallback);
    return state.Return (result);
  }

  Result<Arguments> ReadArgumentsInsideBrackets (char nameValueDivider, char argumentSeparator, char argumentFallback)
  {
    int start = Position;
    var accountant = new BlockAccountant ();
    var separators = new List<int> ();

    void AppendSeparator (int separatorIndex)
    {
      // Consecutive whitespace separators count as a single separator.
      if (separators.Count > 0 && IsInlineWhiteSpace (argumentSeparator) && separators.Last () == separatorIndex - 1)
      {
        separators [separators.Count - 1] = separatorIndex;
        return;
      }

      separators.Add (separatorIndex);
    }

    var dividers = new List<int> ();
    // This scan only records divider and separator indexes at bracket and quote depth zero. The
    // position state puts Position back afterwards, because the accountant needs Position to
    // follow the index.
    using (PositionState)
    {
      for (int i = Position; i < After; i++)
      {
        Position = i;
        accountant.Update (this);
        if (!accountant.InAny)
        {
          if (this [i] == nameValueDivider)
            dividers.Add (i);
          else if (this [i] == argumentSeparator)
            AppendSeparator (i);
        }
      }
    }

    if (accountant.InLiteral)
      return Failure<Arguments> (accountant.UnmatchedLiteralQuoteIndex, After, "Missing closing quote for literal.");

    if (accountant.InBrackets)
      return Failure<Arguments> (accountant.UnmatchedBracketIndex, After, "Missing closing bracket.");

    // An unmatched index while the accountant is no longer inside brackets means a closing bracket
    // appeared with no opener.
    if (accountant.UnmatchedBracketIndex >= 0)
      return Failure<Arguments> (accountant.UnmatchedBracketIndex, accountant.UnmatchedBracketIndex, "Missing opening bracket.");

    // The end of the range acts as a final separator, so the last argument is closed the same way
    // as the others.
    AppendSeparator (After);
    var result = ReadArgumentsFromSeparators (dividers.ToArray (), separators.ToArray ());
    // With the primary separator, more than one argument is accepted at once. A single argument or
    // a failure may still be retried with the fallback separator below.
    if (result.Success && result.Value.Count > 1)
      return result;

    // A failure where primary separators were really present is reported as is. Retrying with
    // spaces would only hide the real error.
    if (!result.Success && separators.Count > 1)
      return result;

    // A fallback of '\0', or one equal to the separator, marks the recursive retry. This stops the
    // recursion after one level.
    if (argumentFallback == argumentSeparator || argumentFallback == '\0')
      return result;

    // Try again using the fallback separator.
    if (!result.Success)
    {
      Position = start;
      return ReadArgumentsInsideBrackets (nameValueDivider, argumentFallback, '\0');
    }

    // The single-argument result is kept unless splitting on the fallback gives more than one
    // argument. For example, "1 2 3" has no commas, so the retry with ' ' returns three arguments.
    Position = start;
    var fallback = ReadArgumentsInsideBrackets (nameValueDivider, argumentFallback, '\0');
    if (fallback.Success && fallback.Value.Count > 1)
      return fallback;

    return result;
  }

  Result<Arguments> ReadArgumentsFromSeparators (int [] dividers, int [] separators)
  {
    // Arguments are cut between consecutive separator indexes, starting just before Start, so the
    // first argument begins at Start.
    int previous = Start - 1;
    var arguments = new List<Argument> ();
    foreach (int separator in separators)
    {
      var argument = ReadSingleArgument (previous + 1, separator - 1, dividers);
      if (!argument.Success)
        return argument.WithValue<Arguments> (null);

      arguments.Add (argument.Value!);
      previous = separator;
    }

    // Position ends on the After of the last argument parser, which is after its trimmed text, not
    // necessarily at the range end.
    Position = arguments.Last ().Parser.After;
    return Success (Start, After, new Arguments (Underlying, arguments.ToArray ()));
  }

  Result<Argument> ReadSingleArgument (int s0, int s1, int [] dividers)
  {
    int divider = -1;
    foreach (int index in dividers)
    {
      // Only dividers inside this argument's span count. More than one, one at the very start, or
      // one preceded by whitespace each fail, at the divider's index.
      if (index >= s0 && index <= s1)
      {
        if (divider >= 0)
          return Failure<Argument> (index, index, $"Only one divider is allowed per argument in <name{this [index]}value> notation.");

        if (index == s0)
          return Failure<Argument> (index, index, $"Empty names are not allowed in <name{this [index]}value> notation.");

        if (IsInlineWhiteSpace (this [index - 1]))
          return Failure<Argument> (index - 1, index - 1, $"There may be no whitespace between the name and the divider in <name{this [index]}value> notation.");

        divider = index;
      }
    }

    if (divider < 0)
    {
      // Unnamed argument.
      s0 = AdvancePastWhitespace (s0);
      // RetreatPastWhitespace returns the index of the last non-blank character, so the value
      // parser is built with length s1 - s0 + 1.
      s1 = RetreatPastWhitespace (s1);
      if (s1 < s0)
        return Failure<Argument> (s0, s0, "Missing argument.");

      return Success (s0, s1, new Argument (null, new Parser (Underlying, s0, s1 - s0 + 1)));
    }

    // Walk backwards from the divider to find the start of the name.
    int nameEnd = divider - 1;
    int nameStart = nameEnd;
    int depth = 0;
    for (int i = nameEnd; i >= s0; i--)
    {
      if (depth > 0)
      {
        if (this [i] == ')')
          depth++;
        else if (this [i] == '(')
          depth--;

        nameStart = i;
      }
      else
      {
        char character = this [i];
        if (IsInlineWhiteSpace (character))
        {
          for (int j = i - 1; j >= s0; j--)
          {
            if (!IsWhiteSpace (this [j]))
              return Failure<Argument> (j, j, "Argument names may not contain any top level whitespace.");
          }

          break;
        }

        if (char.IsLetterOrDigit (character) || character == '-' || character == '_' || character == '+' || character == '.')
          nameStart = i;
        else if (character == ')')
        {
          depth++;
          nameStart = i;
        }
        else if (character == '(')
        {
          depth--;
          nameStart = i;
        }
      }
    }

    // A nonzero depth after the walk means the name's parentheses don't pair up.
    if (depth != 0)
      return Failure<Argument> (s0, divider - 1, "Argument names has unmatched brackets.");

    var name = Underlying.Substring (nameStart, nameEnd - nameStart + 1);
    s0 = divider + 1;
    // Math.Max keeps an empty value after "name:" at zero length instead of a negative one.
    s1 = Math.Max (s0, RetreatPastWhitespace (s1)) + 1;
    var value = new Parser (Underlying, s0, s1 - s0);
    return Success (s0, s1, new Argument (name, value));
  }

  #endregion

  #region Parsing Methods

  /// <summary>
  /// Uses constructor vernacular for the construction of an instance of any type that
  /// has a constructor with the given name.
  /// </summary>
  public IResult ReadConstructor ()
  {
    using var state = PositionState;

    var name = ReadMethod ();
    if (!name.Success)
      return name;

    var assistant = TypeAssistantServer.FindConstructor (name.Value.Item1.Text);
    // The lookup covers any registered type that has a constructor by this name.
    if (assistant == null)
      return Failure<object> (name.Start, name.After, $"No type constructor is associated with '{name.Value.Item1}'.");

    try
    {
      var result = RunConstructor (name.Value.Item1, name.Value.Item2, assistant);
      if (result.Success)
        state.Forget ();

      return result;
    }
    catch (Exception x)
    {
      return Failure<object> (name.Start, name.After, x.Message);
    }
  }

  /// <summary>
  /// Uses constructor vernacular for the construction if an instance of <typeparamref name="T"/>.
  /// </summary>
  public Result<T> ReadConstructor<T> ()
  {
    using var _ = PositionState;

    var name = ReadMethod ();
    if (!name.Success)
      return name.WithValue (default (T));

    var assistant = TypeAssistantServer.FindConstructor<T> (name.Value.Item1.Text);
    if (assistant == null)
      return Failure<T> (name.Start, name.After, $"The '{name.Value.Item1}' constructor is not compatible with the {Naming.Format<T> (Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)} type.");

    try
    {
      return _.Return (RunConstructor<T> (name.Value.Item1, name.Value.Item2, assistant));
    }
    catch (Exception x)
    {
      return Failure<T> (name.Start, name.After, x.Message);
    }
  }

  IResult RunConstructor (Parser constructor, Parser arguments, ITypeAssistant? assistant)
  {
    try
    {
      var name = constructor.Text;
      if (assistant == null)
        return Failure<object> (constructor.Start, constructor.After, $"'{name}' is not a known constructor name.");

      var result = assistant.Parse (name, arguments.Text, null);
      if (result.Success)
        return result;

      // The assistant reports positions relative to the argument text, so they are moved by the
      // argument parser's Start.
      return Failure<object> (arguments.Start + result.Start, arguments.Start + result.After, result.Error);
    }
    catch (Exception x)
    {
      return Failure<object> (arguments.Start, arguments.After, x.Message);
    }
  }

  Result<T> RunConstructor<T> (Parser name, Parser arguments, ITypeAssistant<T>? assistant)
  {
    try
    {
      var text = name.Text;
      if (assistant == null)
        return Failure<T> (name.Start, name.After, $"The '{text}' constructor is not associated with the '{Naming.Format<T> (Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' type.");

      var result = assistant.Parse (text, arguments.Text, null);
      if (result.Success)
        return result;

      return Failure<T> (arguments.Start + result.Start, arguments.Start + result.After, result.Error);
    }
    catch (Exception x)
    {
      return Failure<T> (arguments.Start, arguments.After, x.Message);
    }
  }
  #endregion

  #region Generic Parsing

  /// <summary>
  /// Try to parse the contents of the parser as the notation speifies. There is no
  /// guarantee that the entire range of the parser was read, so '123abc' will register
  /// as an integer for example.
  /// </summary>
  public IResult SniffAndParse (Notation allowedNotations, out Notation usedNotation)
  {
    // OnlyConsider means this notation is the only one allowed. In that case its failure is
    // returned, because no other reader will follow with a better message.
    bool Consider (Notation w) => allowedNotations.HasFlag (w);
    bool OnlyConsider (Notation at) => allowedNotations == at;

    usedNotation = Notation.None;
    if (allowedNotations == Notation.None)
    {
      usedNotation = Notation.None;
      return Failure<object?> (Position, "No notations were allowed, thus no values could be parsed.");
    }

    // Blank input succeeds with a null value and no notation, so empty cells are not errors.
    if (AtEndIgnoringWhitespace)
    {
      int i0 = Math.Min (Position, After - 1);
      Position = After;
      usedNotation = Notation.None;
      return Success (i0, After, (object?) null);
    }

    // The order of the checks decides ambiguous input. Null, quoted text, lists and ranges come
    // first, and free text comes last. For example, "true" is read as boolean before anything else
    // can claim it, and "30°" as an angle before a plain number.
    if (Consider (Notation.Null))
    {
      var nulRes = ReadNull ();
      if (nulRes.Success)
      {
        usedNotation = Notation.Null;
        return nulRes;
      }
    }

    if (Consider (Notation.Text))
    {
      var txtres = ReadQuotedLiteral ();
      if (txtres.Success)
      {
        usedNotation = Notation.Text;
        return txtres;
      }

      if (OnlyConsider (Notation.Text))
        return txtres;
    }

    if (Consider (Notation.List))
    {
      using var _ = PositionState;
      var arguments = AdvancePastBrackets ();
      if (arguments.Success)
      {
        var divided = arguments.Value!.ReadList (',');
        if (divided.Success)
        {
          usedNotation = Notation.List;

          var pears = new IPear?[divided.Value!.Length];
          for (int i = 0; i < pears.Length; i++)
          {
            var item = divided.Value [i];
            var result = item.SniffAndParse (allowedNotations, out var notation);

            // Nested list items are stored as their trimmed text instead of parsed values.
            if (notation == Notation.List)
              pears [i] = Garden.IPear (item.Text.Trim (), null);
            else if (notation == Notation.None || result.Value == null)
              pears [i] = null;
            else
              pears [i] = Garden.IPear (result.Value, null);
          }

          _.Forget ();
          return divided.WithValue<ITwig> (Garden.ITwigFromPears (pears));
        }
      }
    }

    if (Consider (Notation.Range))
    {
      var rnres = ReadNumericRange ();
      if (rnres.Success)
      {
        usedNotation = Notation.Range;
        return rnres;
      }

      if (OnlyConsider (Notation.Range))
        return rnres;
    }

    if (Consider (Notation.Boolean))
    {
      var booleanResult = ReadBoolean ();
      if (booleanResult.Success)
      {
        usedNotation = Notation.Boolean;
        return booleanResult;
      }

      if (OnlyConsider (Notation.Boolean))
        return booleanResult;
    }

    if (Consider (Notation.Angle))
    {
      var angleResult = ReadAngle ();
      if (angleResult.Success)
      {
        usedNotation = Notation.Angle;
        return angleResult;
      }

      if (OnlyConsider (Notation.Angle))
        return angleResult;
    }

    if (Consider (Notation.Interval))
    {
      var intervalReader = ReadInterval ();
      if (intervalReader.Success)
      {
        usedNotation = Notation.Interval;
        return intervalReader;
      }

      if (OnlyConsider (Notation.Interval))
        return intervalReader;
    }

    if (Consider (Notation.Guid))
    {
      var guidReader = ReadGuid ();
      if (guidReader.Success)
      {
        usedNotation = Notation.Guid;
        return guidReader;
      }

      if (OnlyConsider (Notation.Guid))
        return guidReader;
    }

    if (Consider (Notation.TimeSpan))
    {
      var timeres = ReadTime ();
      if (timeres.Success)
      {
        usedNotation = Notation.TimeSpan;
        return timeres;
      }

      if (OnlyConsider (Notation.TimeSpan))
        return timeres;
    }

    if (Consider (Notation.DateTime))
    {
      var dateres = ReadDate ();
      if (dateres.Success)
      {
        usedNotation = Notation.DateTime;
        return dateres;
      }

      if (OnlyConsider (Notation.DateTime))
        return dateres;
    }

    if (Consider (Notation.Point))
    {
      var pointReader = ReadPoint3 ();
      if (pointReader.Success)
      {
        usedNotation = Notation.Point;
        return pointReader;
      }

      if (OnlyConsider (Notation.Point))
        return pointReader;
    }

    if (Consider (Notation.Vector))
    {
      var vectorReader = ReadVector3 ();
      if (vectorReader.Success)
      {
        usedNotation = Notation.Vector;
        return vectorReader;
      }

      if (OnlyConsider (Notation.Vector))
        return vectorReader;
    }

    if (Consider (Notation.Plane))
    {
      var planeResult = ReadPlane ();
      if (planeResult.Success)
      {
        usedNotation = Notation.Plane;
        return planeResult;
      }

      if (OnlyConsider (Notation.Plane))
        return planeResult;
    }

    if (Consider (Notation.Integer))
    {
      var intRes = ReadBigInteger ();
      if (intRes.Success)
      {
        usedNotation = Notation.Integer;
        // Integers that fit in 32 bits are narrowed to int. Larger ones stay BigInteger.
        if (intRes.Value >= int.MinValue && intRes.Value <= int.MaxValue)
          return intRes.WithValue ((int) intRes.Value);

        return intRes;
      }

      if (OnlyConsider (Notation.Integer))
        return intRes;
    }

    if (Consider (Notation.Decimal))
    {
      var dNumber = ReadNumber ();
      if (dNumber.Success)
      {
        usedNotation = Notation.Decimal;
        return dNumber;
      }

      if (OnlyConsider (Notation.Decimal))
        return dNumber;
    }

    if (Consider (Notation.Complex))
    {
      var complexReader = ReadComplex ();
      if (complexReader.Success)
      {
        usedNotation = Notation.Complex;
        return complexReader;
      }

      if (OnlyConsider (Notation.Complex))
        return complexReader;
    }

    #region Lambdas and Functions
    // ---------------------------------------------
    // Lambdas and Functions
    // ---------------------------------------------

    if (Consider (Notation.Function))
    {
      var lamb = ReadFunction ();
      if (lamb.Success)
      {
        usedNotation = Notation.Function;
        return lamb;
      }

      if (OnlyConsider (Notation.Function))
        return lamb;
    }
    #endregion

    #region Remaining formats
    if (Consider (Notation.Colour))
    {
      var colourReader = ReadColour ();
      if (colourReader.Success)
      {
        usedNotation = Notation.Colour;
        return colourReader;
      }

      if (OnlyConsider (Notation.Colour))
        return colourReader;
    }

    if (Consider (Notation.Gradient))
    {
      var gradReader = ReadGradient ();
      if (gradReader.Success)
      {
        usedNotation = Notation.Gradient;
        return gradReader;
      }

      if (OnlyConsider (Notation.Gradient))
        return gradReader;
    }

    if (Consider (Notation.Constructor))
    {
      var constructedReader = ReadConstructor ();
      if (constructedReader.Success)
      {
        usedNotation = Notation.Constructor;
        return constructedReader;
      }

      if (OnlyConsider (Notation.Constructor))
        return constructedReader;
    }
    #endregion

    // Free text only comes last, taking the rest of the range trimmed.
    if (Consider (Notation.Text))
    {
      var fallbackFrom = Position;
      Position = After;

      usedNotation = Notation.Text;
      return Success (fallbackFrom, After, TextToEnd (fallbackFrom).Trim ());
    }

    usedNotation = Notation.None;
    return Failure<object?> (Position, Position, "The notation does not match any known format.");
  }

  /// <summary>
  /// Try to parse a value, using any allowed format notation.
  /// </summary>
  public IResult TryParse (Type type)
  {
    // The generic method is looked up once by reflection and cached. Each call builds the version
    // for the requested type.
    var method = _tryParseMethod ??= GetType ().GetMethods ().First (m => m.IsGenericMethodDefinition && m.Name == nameof (TryParse));
    if (method.MakeGenericMethod (type).Invoke (this, Array.Empty<object> ()) is IResult result)
      return result;

    return Failure<object> (Position, "Can't parse.");
  }

  static MethodInfo? _tryParseMethod;

  public Result<T> TryParse<T> ()
  {
    Result<T> Cast (IResult r)
    {
      if (r is Result<T> q)
        return q;

      // A result of another value type is cast through its boxed value. The reader's type must
      // match T.
      return r.WithValue ((T) r.Value!);
    }

    if (AtEndIgnoringWhitespace)
      return Failure<T> (Position, "Expected value.");

    var t = typeof (T);

    // Nulls - are generically valid for class and interface types.
    if (t.IsClass || t.IsInterface)
    {
      var u = ReadNull ();
      if (u.Success)
        return u.WithValue<T> (default);
    }

    if (t == typeof (bool))
      return Cast (ReadBoolean ());

    if (t == typeof (string))
    {
      int s0 = Position;
      Position = After;
      return Cast (Success (s0, After, TextToEnd (s0).Trim ()));
    }

    if (t == typeof (int))
      return Cast (ReadInteger ());

    if (t == typeof (BigInteger))
      return Cast (ReadBigInteger ());

    if (t == typeof (double))
      return Cast (ReadNumber ());

    if (t == typeof (Complex))
      return Cast (ReadComplex ());

    if (t == typeof (Point2d))
      return Cast (ReadPoint2 ());

    if (t == typeof (Point3d))
      return Cast (ReadPoint3 ());

    if (t == typeof (Vector3d))
      return Cast (ReadVector3 ());

    if (t == typeof (Interval))
      return Cast (ReadInterval ());

    if (t == typeof (Plane))
      return Cast (ReadPlane ());

    if (t == typeof (TimeSpan))
      return Cast (ReadTime ());

    if (t == typeof (DateTime))
      return Cast (ReadDate ());

    if (t == typeof (Guid))
      return Cast (ReadGuid ());

    if (t == typeof (Angle))
      return Cast (ReadAngle ());

    if (t == typeof (Function))
    {
      // Most acceptable inputs are RHS compatible, so parse a constant function
      // as well as any other function types.
      var f = Cast (ReadFunction ());
      if (f.Success)
        return f;

      // A plain number is accepted where a function is expected and becomes a constant function.
      // If that also fails, the function reader's error is returned.
      var n = ReadNumber ();
      if (n.Success)
      {
        var c = new ConstantFunction (n.Value);
        return Cast (n.WithValue (c));
      }

      return f;
    }

    if (t == typeof (Colour))
      return Cast (ReadColour ());

    if (t == typeof (Gradient))
      return Cast (ReadGradient ());

    return Failure<T> (Start, After, $"Native parsing is not defined for '{Naming.Format<T> (Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}'.");
  }
  #endregion
}
