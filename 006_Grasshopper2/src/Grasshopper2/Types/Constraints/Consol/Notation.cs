/*
 * Turns a Sketch into line-based text and reads such text back into a Sketch, reporting problems
 * line by line instead of stopping at the first one. Write emits a header, the two setting lines
 * and the origin's properties. It then writes each entity depth-first so that its fragments come
 * first, labelling each with a letter and a per-letter counter, and finally writes constraints
 * that name those labels; every line ends with its sorted key=value properties. Read splits the
 * text into lines and tokenises each into bare words and properties, then sends it to Setting or
 * Statement, which resolve labels through a dictionary filled by earlier lines. Rebound and
 * Substituted reuse ConstraintTokens and ReadConstraint to rebuild a constraint whose members have
 * been swapped.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>The .consol notation for a sketch, written and read.</summary>
internal static class Notation
{
  /// <summary>
  /// Written in the header; Read reports NewerVersion for a header version above this one or one
  /// that is not an integer.
  /// </summary>
  public const int Version = 1;

  /// <summary>The name of the origin, which every sketch has and which is written only for its properties.</summary>
  private const string OriginLabel = "origin";

  /// <summary>
  /// Keyword of the setting line that carries AllowFixedDrift as yes or no.
  /// </summary>
  private const string FixedDriftWord = "allowfixeddrift";
  /// <summary>
  /// Written after a single-entity angle measure; when reading it counts as the axis only if no
  /// item carries this label.
  /// </summary>
  private const string AxisWord = "x";

  /// <summary>The verb that says how far a written relation may be from true.</summary>
  private const string ErrorsWord = "allowerrors";

  /// <summary>
  /// Numbers are written and parsed in the invariant culture, so the decimal point is '.' whatever
  /// the machine's locale.
  /// </summary>
  private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

  /// <summary>Lenient on input: padded spaces and explicit signs both read.</summary>
  private const NumberStyles NumberStyle =
    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
    NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;

  /// <summary>Statement by statement, every fragment before its curve and every point before
  /// the statement that first supports them, so any prefix of the text is itself a sketch.</summary>
  public static string Write(Sketch sketch, string numberFormat)
  {
    // An unusable format throws ArgumentException here, before any text is built.
    CheckFormat(numberFormat);
    var text = new StringBuilder();
    // The header must be the first significant line, since Read treats the first non-blank,
    // non-comment line as the header.
    text.Append("consol ").Append(Version.ToString(Invariant)).Append('\n');
    text.Append(FixedDriftWord).Append(' ')
        .Append(sketch.AllowFixedDrift ? "yes" : "no").Append('\n');
    // The allowance uses its own format of up to twelve decimals, not numberFormat: 0.5 writes
    // "0.5" and 2 writes "2".
    var errors = sketch.AllowErrors;
    text.Append(ErrorsWord).Append(' ')
        .Append(errors.Value.ToString("0.############", Invariant)).Append(' ')
        .Append(errors.Unit == ErrorUnit.Relative ? "relative" : "absolute").Append('\n');

    // Seeded with the origin, so references to it print as "origin" and NameAndWrite skips it if
    // it turns up among the entities.
    var labels = new Dictionary<ID, string> { [sketch.Origin.Id] = OriginLabel };
    // Per-letter counters, each starting at 1: the first point is p1, the second p2, and the first
    // line l1.
    var counts = new Dictionary<char, int>();

    // The origin's properties are the only part of it the notation can say.
    if (!sketch.Properties(sketch.Origin.Id).IsEmpty)
      WriteLine(text, sketch, sketch.Origin.Id, [OriginLabel]);

    // Used to find fragments by id; a fragment id missing from the sketch's entities is skipped.
    var entities = sketch.Entities.ToDictionary(entity => entity.Id);

    // Assigns a label and writes the statement for one entity, recursing into its fragments first
    // so that the labels they need already exist.
    void NameAndWrite(Entity entity)
    {
      // Makes repeat visits harmless: an entity reached as a fragment and again by the outer loop
      // is written only once.
      if (labels.ContainsKey(entity.Id)) return;

      // The parts first, so the line is written after them.
      foreach (var fragment in entity.Fragments)
        if (entities.TryGetValue(fragment.Id, out var part)) NameAndWrite(part);

      // Any other entity type throws InvalidOperationException, which aborts the whole write.
      char letter = entity switch
      {
        Point => 'p',
        Line => 'l',
        Circle => 'c',
        Arc => 'a',
        Bend => 'b',
        Guide => 'g',
        _ => throw new InvalidOperationException("No notation for " + entity.GetType().Name + ".")
      };
      counts[letter] = counts.TryGetValue(letter, out int n) ? n + 1 : 1;
      // For example the third arc written becomes "a3".
      string name = letter + counts[letter].ToString(Invariant);
      labels[entity.Id] = name;

      // Numeric values come from the sketch's indexer, not the entity, and pass through
      // FormatNumber; referenced entities appear by the labels given to them earlier.
      string[] line = entity switch
      {
        Point p => ["point", name, FormatNumber(sketch[p.X], numberFormat),
                    FormatNumber(sketch[p.Y], numberFormat)],
        Line l => ["line", name, labels[l.Start.Id], labels[l.End.Id]],
        Circle c => ["circle", name, labels[c.Centre.Id], FormatNumber(sketch[c.Radius], numberFormat)],
        Arc a => ["arc", name, labels[a.Centre.Id], labels[a.Start.Id], labels[a.End.Id]],
        Bend b => ["bend", name, labels[b.Start.Id], labels[b.End.Id], FormatNumber(sketch[b.Bulge], numberFormat)],
        Guide g => ["guide", name, g.Axis == GuideAxis.Vertical ? "vertical" : "horizontal",
                    FormatNumber(sketch[g.Intercept], numberFormat), FormatNumber(sketch[g.Angle], numberFormat)],
        _ => throw new InvalidOperationException("No notation for " + entity.GetType().Name + ".")
      };
      WriteLine(text, sketch, entity.Id, line);
    }

    // Entities that are not anyone's fragment are written in the sketch's own entity order.
    foreach (var entity in sketch.Entities) NameAndWrite(entity);

    // Constraints come after all entities so that every member already has a label; a member
    // without one makes the dictionary lookup throw.
    foreach (var constraint in sketch.Constraints)
      WriteLine(text, sketch, constraint.Id, ConstraintTokens(
                  constraint, entity => labels[entity.Id], value => FormatNumber(value, numberFormat)));

    return text.ToString();
  }

  /// <summary>One constraint's words, naming its members through <paramref name="label"/>.</summary>
  private static IEnumerable<string> ConstraintTokens(Constraint constraint, Func<Entity, string> label, Func<double, string> number)
  {
    // A measure is its lower-cased kind name followed by its entity labels, plus the axis word for
    // a one-entity angle: "angle l1 x" against the axis, "angle l1 l2" between two lines.
    // Cursor.Measured reads the same shape back.
    IEnumerable<string> Measured(Measure measure) =>
      new[] { measure.Kind.ToString().ToLowerInvariant() }
        .Concat(measure.Entities.Select(label))
        .Concat(measure.Kind == MeasureKind.Angle && measure.Entities.Length == 1
                  ? new[] { AxisWord }
                  : Array.Empty<string>());

    // Names which end of a curve Smooth joins; ReadConstraint reads it back with Choice("start",
    // "end").
    static string End(bool atStart) => atStart ? "start" : "end";

    // Token order for each kind must match what ReadConstraint reads back. For example Tangent
    // writes its sign as "1" or "-1", the only two tokens Cursor.Sign accepts.
    return constraint switch
    {
      Coincident c => ["coincident", label(c.First), label(c.Second)],
      Fix f => ["fix", label(f.Point)],
      Horizontal h => ["horizontal", .. h.Entities.Select(label)],
      Vertical v => ["vertical", .. v.Entities.Select(label)],
      ParallelLines p => ["parallel", label(p.First), label(p.Second)],
      Perpendicular p => ["perpendicular", label(p.First), label(p.Second)],
      On o => ["on", label(o.Point), label(o.Curve)],
      Tangent t => ["tangent", label(t.First), label(t.Second), t.Sign.ToString(Invariant)],
      Smooth s => ["smooth", label(s.First), End(s.FirstAtStart), label(s.Second), End(s.SecondAtStart),
                   s.Reversed ? "reversed" : "aligned"],
      Concentric c => ["concentric", label(c.First), label(c.Second)],
      Midpoint m => ["midpoint", label(m.Point), label(m.Curve)],
      Dimension d => ["dimension", .. Measured(d.Measure), number(d.Value)],
      Relation r => ["relation", .. Measured(r.First), .. Measured(r.Second),
                     number(r.Scale), number(r.Offset)],
      Reference r => ["reference", .. Measured(r.Measure)],
      Equal e => ["equal", e.Kind.ToString().ToLowerInvariant(), .. e.Curves.Select(label)],
      _ => throw new InvalidOperationException("No notation for " + constraint.GetType().Name + ".")
    };
  }

  private static void WriteLine(StringBuilder text, Sketch sketch, ID id, IEnumerable<string> tokens)
  {
    // Tokens are joined with single spaces, which is why CheckFormat rejects formats that produce
    // whitespace.
    text.Append(string.Join(" ", tokens));
    // Ordinal sorting by key keeps the output the same whatever order the properties are stored
    // in.
    foreach (var prop in sketch.Properties(id).OrderBy(pair => pair.Key, StringComparer.Ordinal))
      text.Append(' ').Append(prop.Key).Append('=').Append(Quote(prop.Value));
    text.Append('\n');
  }

  /// <summary>Quoted only when there is no alternative.</summary>
  private static string Quote(string value)
  {
    // A non-empty value of letters, digits, '_', '.' and '-' stays bare: red stays red, while "two
    // words" and the empty string are quoted.
    if (value.Length > 0 && value.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '-'))
      return value;
    var text = new StringBuilder("\"");
    foreach (char c in value)
    {
      switch (c)
      {
        // Each escape here is undone by Unquote, which maps n, r and t back and keeps any other
        // escaped character as it is.
        case '"': text.Append("\\\""); continue;
        case '\\': text.Append("\\\\"); continue;
        case '\n': text.Append("\\n"); continue;
        case '\r': text.Append("\\r"); continue;
        case '\t': text.Append("\\t"); continue;
      }
      text.Append(c);
    }
    return text.Append('"').ToString();
  }

  /// <summary>The number as the operator asked to see it, without the sign that only the
  /// rounding put there.</summary>
  internal static string FormatNumber(double value, string numberFormat)
  {
    // Rounding can leave a sign on zero: -0.0001 with "0.00" gives "-0.00", which parses to 0, so
    // "0.00" is written instead.
    string text = value.ToString(numberFormat, Invariant);
    if (text.StartsWith("-", StringComparison.Ordinal)
        && double.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                           | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint
                           | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                           Invariant, out double parsed) && parsed == 0)
      text = text[1..];
    return text;
  }

  /// <summary>
  /// Checks that numberFormat gives text Read can tokenise and parse, and throws ArgumentException
  /// otherwise.
  /// </summary>
  private static void CheckFormat(string numberFormat)
  {
    string text;
    try
    {
      // A negative value with a fraction and more than three integer digits exercises the format's
      // sign, separators and decimals.
      text = (-1234.5678).ToString(numberFormat, Invariant);
    }
    catch (FormatException)
    {
      // Reported as an argument problem naming the parameter, rather than as a FormatException.
      throw new ArgumentException("'" + numberFormat + "' is not a valid number format.", nameof(numberFormat));
    }

    // Whitespace would split the number into two tokens, '=' would turn it into a property and '"'
    // would be a stray quote. For example "N2" gives "-1,234.57", which passes because thousands
    // separators parse.
    bool readable = text.Length > 0 && text.All(c => !char.IsWhiteSpace(c) && c != '"' && c != '=')
                    && double.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                       | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint
                                       | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                                       Invariant, out double parsed);
    if (!readable)
      throw new ArgumentException(
        "The number format '" + numberFormat + "' writes numbers like '" + text
        + "', which can't be read back.", nameof(numberFormat));
  }

  /// <summary>
  /// Never fails on malformed text: each faulty line adds a ParseProblem and is left out, and the
  /// lines after it still read.
  /// </summary>
  public static Sketch Read(string text, out ImmutableArray<ParseProblem> problems)
  {
    var built = ImmutableArray.CreateBuilder<ParseProblem>();
    // Each successful call returns a new sketch that replaces this one; a line that throws partway
    // keeps whatever it had already added.
    var sketch = Sketch.Empty;
    // Labels are case-sensitive, and a label can only be used on a line after the one that defines
    // it.
    var labels = new Dictionary<string, Entity>(StringComparer.Ordinal) { [OriginLabel] = sketch.Origin };

    // A null text reads as empty; a trailing '\r' from Windows line ends is removed by the Trim
    // below.
    string[] lines = (text ?? string.Empty).Split('\n');
    bool read = false;
    for (int at = 0; at < lines.Length; at++)
    {
      string raw = lines[at].Trim();
      // Blank and '#' lines are skipped and are never taken as the header.
      if (raw.Length == 0 || raw.StartsWith("#", StringComparison.Ordinal)) continue;
      // One-based position in the split text, so reported lines count the skipped ones too.
      int number = at + 1;
      // Names the statement for InvalidItem; it stays null if tokenising throws first.
      string? word = null;
      try
      {
        var parts = Tokenise(raw);
        // Bare words keep their order, but properties may sit anywhere among them, since the two
        // are separated here.
        var tokens = parts.Where(pair => pair.Key == null).Select(pair => pair.Value).ToArray();
        var properties = parts.Where(pair => pair.Key != null).ToArray();

        // The header is what says which notation follows.
        if (!read)
        {
          // Only the first significant line is examined as a header.
          read = true;
          // A header is exactly "consol" and a version; any properties on that line are ignored.
          if (tokens.Length == 2 && tokens[0] == "consol")
          {
            // Older or equal versions read without comment.
            if (!int.TryParse(tokens[1], NumberStyles.Integer, Invariant, out int version) || version > Version)
              built.Add(new ParseProblem(number, ParseProblemKind.NewerVersion, tokens[1]));
            continue;
          }
          // Without a header the problem is recorded, and the line is still read as an ordinary
          // statement.
          built.Add(new ParseProblem(number, ParseProblemKind.MissingHeader));
        }

        word = tokens.FirstOrDefault();
        // Setting lines carry no properties; the first property key is reported as an extra
        // operand.
        if (word == FixedDriftWord || word == ErrorsWord)
        {
          if (properties.Length > 0)
            throw new NotationException(ParseProblemKind.ExtraOperands, properties[0].Key);
          sketch = Setting(sketch, tokens);
          continue;
        }

        // The id says where the line's properties go: the new item, the new constraint or the
        // origin.
        sketch = Statement(sketch, tokens, labels, out var id);
        foreach (var property in properties)
        {
          // If a key is invalid, the statement and any earlier properties on the line stay in the
          // sketch.
          if (!Sketch.IsPropertyKey(property.Key))
            throw new NotationException(ParseProblemKind.InvalidPropertyKey, property.Key);
          sketch = sketch.WithProperty(id, property.Key, property.Value);
        }
      }
      catch (NotationException problem)
      {
        // The offending token comes from the exception, and the line number from the loop.
        built.Add(new ParseProblem(number, problem.Kind, problem.Token));
      }
      catch (Exception problem) when (problem is FormatException or ArgumentException)
      {
        // The constructors judge the operands: it is the statement's fault, and the rest of
        // the document still stands.
        built.Add(new ParseProblem(number, ParseProblemKind.InvalidItem, word));
      }
    }

    // Other exception types are not caught and leave Read.
    problems = built.ToImmutable();
    return sketch;
  }

  /// <summary>A setting line, read back into the sketch's setting.</summary>
  private static Sketch Setting(Sketch sketch, string[] tokens)
  {
    // An empty label dictionary is enough because setting lines name no items.
    var cursor = new Cursor(tokens, new Dictionary<string, Entity>());
    cursor.Next();
    if (tokens[0] == FixedDriftWord)
    {
      // Only "yes" or "no" is accepted, for example "allowfixeddrift yes".
      bool allow = cursor.Choice("yes", "no");
      cursor.End();
      return sketch.WithAllowFixedDrift(allow);
    }

    // Either a named allowance with nothing after it ("allowerrors small") or a number followed by
    // its unit ("allowerrors 0.01 relative").
    string word = cursor.Next();
    var named = word switch
    {
      "none" => (ErrorAllowance?)ErrorAllowance.None,
      "small" => ErrorAllowance.Small,
      "medium" => ErrorAllowance.Medium,
      "large" => ErrorAllowance.Large,
      _ => null
    };
    if (named is { } allowed)
    {
      cursor.End();
      return sketch.WithAllowErrors(allowed);
    }

    // A word that is neither a known name nor a number is reported as unexpected.
    if (!double.TryParse(word, NumberStyle, Invariant, out double value))
      throw new NotationException(ParseProblemKind.UnexpectedWord, word);
    // A value that parses but is NaN, infinite or negative is reported as not a number.
    if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
      throw new NotationException(ParseProblemKind.NotANumber, word);
    bool relative = cursor.Choice("relative", "absolute");
    cursor.End();
    return sketch.WithAllowErrors(new ErrorAllowance(value, relative ? ErrorUnit.Relative : ErrorUnit.Absolute));
  }

  /// <param name="id">the written statement's, or the one it changed</param>
  private static Sketch Statement(Sketch sketch, string[] tokens, Dictionary<string, Entity> labels,
                                  out ID id)
  {
    // A line holding only key=value pairs has no statement to attach them to.
    if (tokens.Length == 0)
      throw new NotationException(ParseProblemKind.PropertiesOnly);
    string word = tokens[0];
    var cursor = new Cursor(tokens, labels);
    cursor.Next();

    switch (word)
    {
      // The origin cannot be created or moved; this statement only lets the following properties
      // attach to it.
      case "origin":
        // "origin" with operands is reported as extra operands.
        cursor.End();
        id = sketch.Origin.Id;
        return sketch;

      case "point":
      {
        // The label is checked before the operands but recorded only after the item is added, so a
        // failing line leaves it free.
        string label = cursor.NewLabel();
        double x = cursor.Number(), y = cursor.Number();
        cursor.End();
        // An ArgumentException from the sketch here is caught by Read as an invalid item.
        sketch = sketch.AddPoint(x, y, out var entity);
        return Labelled(sketch, labels, label, entity, out id);
      }
      case "line":
      {
        string label = cursor.NewLabel();
        // Declarators are evaluated left to right, so the first label is the start and the second
        // the end.
        Point start = cursor.Entity<Point>(), end = cursor.Entity<Point>();
        cursor.End();
        sketch = sketch.AddLine(start, end, out var entity);
        return Labelled(sketch, labels, label, entity, out id);
      }
      case "circle":
      {
        string label = cursor.NewLabel();
        var centre = cursor.Entity<Point>();
        double radius = cursor.Number();
        cursor.End();
        sketch = sketch.AddCircle(centre, radius, out var entity);
        return Labelled(sketch, labels, label, entity, out id);
      }
      case "arc":
      {
        string label = cursor.NewLabel();
        Point centre = cursor.Entity<Point>(), start = cursor.Entity<Point>(), end = cursor.Entity<Point>();
        cursor.End();
        sketch = sketch.AddArc(centre, start, end, out var entity);
        return Labelled(sketch, labels, label, entity, out id);
      }
      case "bend":
      {
        string label = cursor.NewLabel();
        Point start = cursor.Entity<Point>(), end = cursor.Entity<Point>();
        double bulge = cursor.Number();
        cursor.End();
        sketch = sketch.AddBend(start, end, bulge, out var entity);
        return Labelled(sketch, labels, label, entity, out id);
      }
      case "guide":
      {
        string label = cursor.NewLabel();
        // "vertical" gives true, "horizontal" false; any other word is unexpected.
        var axis = cursor.Choice("vertical", "horizontal") ? GuideAxis.Vertical : GuideAxis.Horizontal;
        double intercept = cursor.Number(), angle = cursor.Number();
        cursor.End();
        sketch = sketch.AddGuide(axis, intercept, angle, out var entity);
        return Labelled(sketch, labels, label, entity, out id);
      }
    }

    // Any other word is taken as a constraint; ReadConstraint reports unknown words as
    // UnknownItem.
    return Added(sketch, cursor, ReadConstraint(word, tokens, cursor), out id);
  }

  /// <summary>
  /// Reads a constraint's operands in the order ConstraintTokens writes them; callers check for
  /// leftover tokens afterwards.
  /// </summary>
  private static Constraint ReadConstraint(string kind, string[] tokens, Cursor cursor)
  {
    // Arguments are evaluated left to right, so constructor parameters take the tokens in written
    // order.
    switch (kind)
    {
      case "coincident":
        return new Coincident(cursor.Entity<Point>(), cursor.Entity<Point>());
      case "fix":
        return new Fix(cursor.Entity<Point>());
      case "horizontal":
      case "vertical":
        // Two tokens, the keyword and one operand, mean the line form ("horizontal l1"); otherwise
        // two points are read ("horizontal p1 p2").
        if (tokens.Length == 2)
        {
          var line = cursor.Entity<Line>();
          return kind == "horizontal" ? new Horizontal(line) : new Vertical(line);
        }
        else
        {
          Point start = cursor.Entity<Point>(), end = cursor.Entity<Point>();
          return kind == "horizontal" ? new Horizontal(start, end) : new Vertical(start, end);
        }
      case "parallel":
        return new ParallelLines(cursor.Directed(), cursor.Directed());
      case "perpendicular":
        return new Perpendicular(cursor.Directed(), cursor.Directed());
      case "on":
        return new On(cursor.Entity<Point>(), cursor.Curve());
      case "tangent":
        return new Tangent(cursor.Curve(), cursor.Curve(), cursor.Sign());
      case "smooth":
      {
        var first = cursor.Curve();
        bool firstAtStart = cursor.Choice("start", "end");
        var second = cursor.Curve();
        bool secondAtStart = cursor.Choice("start", "end");
        // Choice returns true for "aligned", so reversed is true only for "reversed".
        bool reversed = !cursor.Choice("aligned", "reversed");
        return new Smooth(first, firstAtStart, second, secondAtStart, reversed);
      }
      case "concentric":
        // Any labelled item is accepted here; the constructor decides which kinds may be
        // concentric.
        return new Concentric(cursor.Entity<Entity>(), cursor.Entity<Entity>());
      case "midpoint":
        return new Midpoint(cursor.Entity<Point>(), cursor.Curve());
      case "dimension":
        return new Dimension(cursor.Measured(), cursor.Number());
      case "relation":
      {
        var first = cursor.Measured();
        var second = cursor.Measured();
        double scale = cursor.Number(), offset = cursor.Number();
        return new Relation(first, second, scale, offset);
      }
      case "reference":
        return new Reference(cursor.Measured());
      case "equal":
      {
        // Only length and radius equalities can be read; the writer produces these words by
        // lower-casing MeasureKind names.
        var kind2 = cursor.Choice("length", "radius") ? MeasureKind.Length : MeasureKind.Radius;
        var curves = new List<Entity>();
        // Every remaining token is taken as a curve, so nothing is left over for End; a count of
        // zero is left to the constructor.
        while (!cursor.AtEnd)
          curves.Add(cursor.Curve());
        return new Equal(kind2, curves);
      }
    }
    throw new NotationException(ParseProblemKind.UnknownItem, kind);
  }

  /// <summary>The same constraint with every member replaced through <paramref name="swap"/>,
  /// written out and read back so its constructor checks the result.</summary>
  internal static Constraint Rebound(Constraint constraint, Func<Entity, Entity> swap)
  {
    var labels = new Dictionary<string, Entity>(StringComparer.Ordinal);
    string[] tokens = ConstraintTokens(constraint, entity =>
    {
      string label = entity.Id.ToString();
      labels[label] = swap(entity);
      return label;
    }, value => value.ToString("R", Invariant)).ToArray();

    var cursor = new Cursor(tokens, labels);
    cursor.Next();
    // The same checks as parsing run here, so a swap that gives a member the wrong type or invalid
    // values throws.
    var rebound = ReadConstraint(tokens[0], tokens, cursor);
    cursor.End();
    // The rebuilt constraint keeps the id of the constraint it replaces.
    return rebound.WithId(constraint.Id);
  }

  /// <summary>The constraint with its members swapped, or null where the swap merges members
  /// it needs apart or makes it invalid.</summary>
  internal static Constraint? Substituted(Constraint constraint, Func<Entity, Entity> swap)
  {
    // True when the swap maps distinct members onto fewer ids, for example coincident p1 p2 with
    // p2 swapped for p1: two ids before and one after.
    bool Collapses(ImmutableArray<Entity> entities) =>
      entities.Select(entity => swap(entity).Id).Distinct().Count()
      < entities.Select(entity => entity.Id).Distinct().Count();

    // Equal never counts as collapsed here. A relation collapses within either measure, or when
    // both measures end up with the same kind and the same swapped members in the same order.
    bool collapsed = constraint switch
    {
      Equal => false,
      Relation r => Collapses(r.First.Entities) || Collapses(r.Second.Entities)
                    || r.First.Kind == r.Second.Kind
                    && r.First.Entities.Select(entity => swap(entity).Id)
                        .SequenceEqual(r.Second.Entities.Select(entity => swap(entity).Id)),
      _ => Collapses(constraint.Entities)
    };
    if (collapsed)
      return null;

    // Collapses are found before rebuilding; anything else a constructor rejects with
    // ArgumentException also yields null.
    try
    {
      return Rebound(constraint, swap);
    }
    catch (ArgumentException)
    {
      return null;
    }
  }

  /// <summary>Records the new item under its label.</summary>
  private static Sketch Labelled(Sketch sketch, Dictionary<string, Entity> labels, string label,
                                 Entity entity, out ID id)
  {
    // NewLabel has already checked that the label is free.
    labels[label] = entity;
    id = entity.Id;
    return sketch;
  }

  /// <summary>A constraint statement: its operands end here, and the constraint is added to
  /// the sketch.</summary>
  private static Sketch Added(Sketch sketch, Cursor cursor, Constraint constraint, out ID id)
  {
    // Leftover tokens stop the statement before the constraint is added.
    cursor.End();
    sketch = sketch.Add(constraint, out var added);
    id = added.Id;
    return sketch;
  }

  /// <summary>The line's items, its properties under their keys, the quoted ones with their
  /// quotes taken off.</summary>
  private static List<KeyValuePair<string, string>> Tokenise(string line)
  {
    // Bare words are stored with a null key and properties with their key, in the order they
    // appear.
    var parts = new List<KeyValuePair<string, string>>();
    int at = 0;
    while (at < line.Length)
    {
      if (char.IsWhiteSpace(line[at])) { at++; continue; }
      int start = at;
      while (at < line.Length && !char.IsWhiteSpace(line[at]) && line[at] != '=' && line[at] != '"') at++;
      string key = line[start..at];
      if (at < line.Length && line[at] == '=')
      {
        at++;
        // colour=red gives ("colour", "red"), and note="a b" gives ("note", "a b").
        string value = at < line.Length && line[at] == '"' ? Unquote(line, ref at) : Bare(line, ref at);
        parts.Add(new KeyValuePair<string, string>(key, value));
      }
      else if (at < line.Length && line[at] == '"')
        throw new NotationException(ParseProblemKind.StrayQuote);
      else
        parts.Add(new KeyValuePair<string, string>(null!, key));
    }
    return parts;
  }

  private static string Bare(string line, ref int index)
  {
    // A bare value runs to the next whitespace, so it can contain '=' or '"': "a=b=c" gives key
    // "a" and value "b=c".
    int start = index;
    while (index < line.Length && !char.IsWhiteSpace(line[index])) index++;
    return line[start..index];
  }

  private static string Unquote(string line, ref int index)
  {
    var value = new StringBuilder();
    // Skips the opening quote; when the value is returned, index points past the closing quote.
    index++;
    while (index < line.Length)
    {
      char c = line[index++];
      if (c == '"') return value.ToString();
      if (c != '\\') { value.Append(c); continue; }
      // A backslash at the very end leaves the quote unclosed.
      if (index >= line.Length) break;
      char escaped = line[index++];
      value.Append(escaped switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => escaped });
    }
    throw new NotationException(ParseProblemKind.UnclosedQuote);
  }

  /// <summary>Reading one line's items one after another, checking each as it comes.</summary>
  private sealed class Cursor
  {
    private readonly string[] _tokens;
    /// <summary>
    /// The same dictionary Read fills, so labels defined on earlier lines resolve here.
    /// </summary>
    private readonly Dictionary<string, Entity> _labels;
    private int _index;

    public Cursor(string[] tokens, Dictionary<string, Entity> labels) { _tokens = tokens; _labels = labels; }

    public string Next()
    {
      // The line's keyword is reported as the statement that is missing operands.
      if (_index >= _tokens.Length)
        throw new NotationException(ParseProblemKind.MissingOperands, _tokens[0]);
      return _tokens[_index++];
    }

    public bool AtEnd => _index >= _tokens.Length;

    /// <summary>Takes <c>x</c>, the axis, if it comes next and no item is labelled so.</summary>
    public bool TakeAxis()
    {
      // With a label named "x", "angle l1 x" reads as the angle between l1 and that item.
      if (_index >= _tokens.Length || _tokens[_index] != AxisWord || _labels.ContainsKey(AxisWord))
        return false;
      _index++;
      return true;
    }

    public void End()
    {
      if (_index < _tokens.Length)
        throw new NotationException(ParseProblemKind.ExtraOperands, _tokens[_index]);
    }

    public string NewLabel()
    {
      string label = Next();
      // The origin's label is already taken, so "point origin 0 0" is refused.
      if (_labels.ContainsKey(label))
        throw new NotationException(ParseProblemKind.LabelTaken, label);
      return label;
    }

    public T Entity<T>() where T : Entity
    {
      string label = Next();
      if (!_labels.TryGetValue(label, out var entity))
        throw new NotationException(ParseProblemKind.UnknownLabel, label);
      // An unknown label and a label of the wrong type are reported separately.
      return entity as T ?? throw new NotationException(ParseProblemKind.WrongEntity, label);
    }

    /// <summary>Any labelled item that isn't a point.</summary>
    public Entity Curve()
    {
      var entity = Entity<Entity>();
      // The token just consumed is the offending label.
      if (entity is Point) throw new NotationException(ParseProblemKind.WrongEntity, _tokens[_index - 1]);
      return entity;
    }

    /// <summary>An item that has a direction, as parallelism, perpendicularity and angles
    /// need.</summary>
    public Entity Directed()
    {
      var entity = Entity<Entity>();
      // Measure.IsDirected decides which items have a direction.
      if (!Measure.IsDirected(entity))
        throw new NotationException(ParseProblemKind.WrongEntity, _tokens[_index - 1]);
      return entity;
    }

    public double Number()
    {
      string token = Next();
      if (!double.TryParse(token, NumberStyle, Invariant, out double value))
        throw new NotationException(ParseProblemKind.NotANumber, token);
      return value;
    }

    public int Sign()
    {
      string token = Next();
      // Only these exact tokens are signs; "+1" is refused.
      if (token == "1") return 1;
      if (token == "-1") return -1;
      throw new NotationException(ParseProblemKind.NotASign, token);
    }

    public bool Choice(string first, string second)
    {
      string token = Next();
      // True for the first word and false for the second, which callers rely on when mapping to
      // enums and flags.
      if (token == first) return true;
      if (token == second) return false;
      throw new NotationException(ParseProblemKind.UnexpectedWord, token);
    }

    public Measure Measured()
    {
      // The words read here must match the lower-cased MeasureKind names that ConstraintTokens
      // writes.
      string kind = Next();
      switch (kind)
      {
        case "distance": return Measure.Distance(Entity<Point>(), Entity<Point>());
        case "width": return Measure.Width(Entity<Point>(), Entity<Point>());
        case "height": return Measure.Height(Entity<Point>(), Entity<Point>());
        case "length": return Measure.Length(Curve());
        case "radius": return Measure.Radius(Curve());
        case "sweep": return Measure.Sweep(Curve());
        case "intercept":
          return Measure.Intercept(Entity<Guide>());
        case "angle":
        {
          var first = Directed();
          // One directed item followed by the axis word is an angle against the axis; otherwise a
          // second directed item is read.
          return TakeAxis() ? Measure.Angle(first) : Measure.Angle(first, Directed());
        }
      }
      throw new NotationException(ParseProblemKind.UnknownMeasure, kind);
    }
  }
}
