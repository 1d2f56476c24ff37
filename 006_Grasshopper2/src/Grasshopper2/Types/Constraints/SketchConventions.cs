using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Grasshopper2.Expressions;
using Grasshopper2.Parsing;

using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// The conventions a sketch carries as properties: construction flags, names,
/// driving expressions and output codes.
/// </summary>
internal static class SketchConventions
{
    // What a sketch carries as properties, one string each.

    public const string ConstructionKey = "construction";
    public const string NameKey = "name";
    public const string ExpressionKey = "expression";
    public const string OutputKey = "output";

    // Which entities carry what, and what that asks of them.

    /// <summary>Whether a measure is an angle, so takes a section.</summary>
    public static bool IsAngle(this Consol.MeasureKind kind) =>
        kind is Consol.MeasureKind.Angle or Consol.MeasureKind.Sweep;

    /// <summary>Whether a measure runs along a curve, so takes points along it.</summary>
    public static bool IsAlongCurve(this Consol.MeasureKind kind) =>
        kind is Consol.MeasureKind.Length or Consol.MeasureKind.Sweep;

    /// <summary>
    /// Whether an entity is construction: a guide always is, and the flag, else.
    /// </summary>
    public static bool IsConstruction(this Consol.Sketch sketch, Consol.Entity entity) =>
        entity is Consol.Guide || sketch.Property(entity.Id, ConstructionKey) == "true";

    /// <summary>
    /// The same sketch with the flag on or off. Guides are always construction and
    /// carry nothing, so are left as they are.
    /// </summary>
    public static Consol.Sketch WithConstruction(this Consol.Sketch sketch, Consol.Entity entity, bool construction) =>
        entity is Consol.Guide ? sketch : sketch.WithProperty(entity.Id, ConstructionKey, construction ? "true" : null);

    /// <summary>The name of an entity, or of the measure a constraint holds, if it has one.</summary>
    public static string? NameOf(this Consol.Sketch sketch, Consol.ID id) =>
        sketch.Property(id, NameKey);

    /// <summary>
    /// The name a dimension, or a point with its abscissa fixed away from the origin, is
    /// driven by, if it has a valid one and carries no expression.
    /// </summary>
    public static string? DrivingName(this Consol.Sketch sketch, Consol.ID id)
    {
        string? name = sketch.NameOf(id);
        // An expression takes precedence over a name, and a name that isn't a valid variable
        // drives nothing.
        if (name is null || sketch.ExpressionOf(id) is not null || !Prose.IsVariableName(name, out _))
        {
            return null;
        }
        if (sketch.FindConstraint(id) is Consol.Constraints.IDimension)
        {
            return name;
        }
        // A point is driven only when its abscissa is fixed away from the origin, the same test as
        // IsInputPoint.
        return sketch.Find(id) is Consol.Point point && sketch.IsFixed(point.X) && !sketch.IsOrigin(point.X) ? name : null;
    }

    /// <summary>
    /// Whether a point is one an input names: its abscissa is fixed away from the origin.
    /// </summary>
    public static bool IsInputPoint(this Consol.Sketch sketch, Consol.Point point) =>
        sketch.IsFixed(point.X) && !sketch.IsOrigin(point.X);

    /// <summary>The named point at the same spot as a point, if there is one.</summary>
    public static Consol.Point? NamedAt(this Consol.Sketch sketch, Consol.Point point)
    {
        (int x, int y) = SketchChains.Spot(sketch, point);
        // This returns the first named point in entity order whose spot matches exactly.
        return sketch.Entities.OfType<Consol.Point>()
            .FirstOrDefault(other => sketch.NameOf(other.Id) is not null
                && SketchChains.Spot(sketch, other) is var (otherX, otherY) && otherX == x && otherY == y);
    }

    /// <summary>The same sketch with the name changed; blank clears it.</summary>
    public static Consol.Sketch WithName(this Consol.Sketch sketch, Consol.ID id, string? name) =>
        sketch.WithProperty(id, NameKey, string.IsNullOrWhiteSpace(name) ? null : name.Trim());

    /// <summary>
    /// The expression a dimension is driven by, or one of an input's values holds, if any.
    /// </summary>
    public static string? ExpressionOf(this Consol.Sketch sketch, Consol.ID id) =>
        sketch.Property(id, ExpressionKey);

    /// <summary>The same sketch with the expression set; blank clears it.</summary>
    /// <exception cref="ArgumentException">If the entity is neither a named point nor a dimension.</exception>
    public static Consol.Sketch WithExpression(this Consol.Sketch sketch, Consol.ID id, string? expression)
    {
        // The check is on the id's kind, not on whether a point is named.
        if (sketch.FindConstraint(id) is not Consol.Constraints.IDimension && sketch.Find(id) is not Consol.Point)
        {
            throw new ArgumentException("Only dimensions and points can be driven by an expression.", nameof(id));
        }
        return sketch.WithProperty(id, ExpressionKey, string.IsNullOrWhiteSpace(expression) ? null : expression.Trim());
    }

    /// <summary>The codes an entity measure is output under.</summary>
    public static string[] OutputsOf(this Consol.Sketch sketch, Consol.ID id) =>
        sketch.Property(id, OutputKey) is { } codes ? SplitCodes(codes) : [];// means no output

    /// <summary>The same sketch with the codes an entity or measure is output under set; blank clears them all.</summary>
    /// <exception cref="ArgumentException">If the entity is not a point or curve, nor a measure.</exception>
    public static Consol.Sketch WithOutputs(this Consol.Sketch sketch, Consol.ID id, string? codes)
    {
        if (!sketch.IsCodeable(id))
        {
            throw new ArgumentException("Only curves, points and measures can be outputs.", nameof(id));
        }
        string[] carried = codes is null ? [] : SplitCodes(codes);
        // The codes are trimmed, blanks are dropped and repeats are removed case-insensitively
        // before joining. An empty list removes the property rather than storing an empty string.
        return sketch.WithProperty(id, OutputKey, carried.Length == 0 ? null : string.Join(",", carried));
    }

    /// <summary>The codes a string of them names, each named once however written.</summary>
    public static string[] SplitCodes(string codes) =>
        [.. codes.Split(',').Select(code => code.Trim()).Where(code => code.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase)];

    /// <summary>
    /// The line an item parsed from, and what was wrong with it, in words, for printing.
    /// </summary>
    public static string Describe(this ParseProblem problem)
    {
        string token = problem.Token;
        string message = problem.Kind switch
        {
            ParseProblemKind.MissingHeader => "the text has no 'consol' header; reading it anyway.",
            ParseProblemKind.NewerVersion => $"written by a newer version of the solver (format {token}); reading it anyway.",
            ParseProblemKind.PropertiesOnly => "the line holds only properties.",
            ParseProblemKind.UnknownItem => $"'{token}' is not something a sketch can hold.",
            ParseProblemKind.MissingOperands => $"'{token}' needs more operands.",
            ParseProblemKind.ExtraOperands => $"too many operands, starting at '{token}'.",
            ParseProblemKind.LabelTaken => $"the label '{token}' is already taken.",
            ParseProblemKind.UnknownLabel => $"nothing is labelled '{token}'.",
            ParseProblemKind.WrongEntity => $"'{token}' is the wrong kind of entity here.",
            ParseProblemKind.NotANumber => $"'{token}' is not a number.",
            ParseProblemKind.NotASign => $"'{token}' is not a tangent sign; use 1 or -1.",
            ParseProblemKind.UnexpectedWord => $"'{token}' was not expected here.",
            ParseProblemKind.UnknownMeasure => $"'{token}' is not a kind of measure.",
            ParseProblemKind.InvalidPropertyKey => $"'{token}' is not a valid property key.",
            ParseProblemKind.StrayQuote => "quotes are only allowed around property values.",
            ParseProblemKind.UnclosedQuote => "a quoted value is never closed.",
            ParseProblemKind.InvalidItem => $"the operands don't make a valid '{token}'.",
            _ => problem.Kind.ToString(),
        };
        // Every message is prefixed with the line it came from.
        return $"Line {problem.Line}: {message}";
    }

    /// <summary>How loose a residual is allowed to stay, in words, for showing.</summary>
    public static string FormatAllowance(ErrorAllowance allowance) =>
        allowance.Unit == ErrorUnit.Absolute
            ? FormatUnits(allowance.Value)
            : allowance.Value is 0 or >= 0.0001
                ? AllowanceNumber(allowance.Value * 100) + " %"
                : AllowanceNumber(allowance.Value * 1e6) + " ppm";

    /// <summary>An absolute allowance in units of the sketch, each read off its scales.</summary>
    public static string FormatUnits(double units)
    {
        string Counted(double count, string word)
        {
            string number = AllowanceNumber(count);
            // Plurality is decided on the rounded text, so 1.00001 prints as "1 unit".
            return number == "1" ? "1 " + word : number + " " + word + "s";
        }
        // The largest scale the value reaches is used. For example, 0.0025 shows as "2.5
        // milliunits" and 5e-7 as "500 nanounits". Zero stays in units.
        return units is 0 or >= 1 ? Counted(units, "unit")
             : units >= 1e-3 ? Counted(units * 1e3, "milliunit")
             : units >= 1e-6 ? Counted(units * 1e6, "microunit")
             :                 Counted(units * 1e9, "nanounit");
    }

    /// <summary>
    /// The invariant culture keeps the decimal point a dot, and at most four decimals are shown
    /// with trailing zeros dropped.
    /// </summary>
    private static string AllowanceNumber(double value) =>
        value.ToString("0.####", CultureInfo.InvariantCulture);

    // The words an allowance may end in, each before the shorter ones it ends with.
    private static readonly (string Word, double Factor, ErrorUnit Unit)[] AllowanceWords =
    [
        ("milliunits", 1e-3, ErrorUnit.Absolute), ("microunits", 1e-6, ErrorUnit.Absolute),
        ("milliunit", 1e-3, ErrorUnit.Absolute), ("microunit", 1e-6, ErrorUnit.Absolute),
        ("nanounits", 1e-9, ErrorUnit.Absolute), ("nanounit", 1e-9, ErrorUnit.Absolute),
        ("units", 1, ErrorUnit.Absolute), ("unit", 1, ErrorUnit.Absolute),
        ("ppm", 1e-6, ErrorUnit.Relative), ("%", 0.01, ErrorUnit.Relative),
    ];

    /// <summary>Reads a residual error in a sketch's units, or in percent or parts per million.</summary>
    public static Result<ErrorAllowance> ParseAllowance(string? text)
    {
        string source = text ?? string.Empty;
        string body = source.Trim();
        double factor = 1;
        ErrorUnit unit = ErrorUnit.Absolute;
        // The first word the text ends with wins, so each word must come before any shorter word
        // that is its suffix. If "units" came first, "5 milliunits" would match it and leave "5
        // milli" unparseable.
        foreach ((string word, double scale, ErrorUnit kind) in AllowanceWords)
        {
            if (body.EndsWith(word, StringComparison.OrdinalIgnoreCase))
            {
                body = body.Substring(0, body.Length - word.Length).Trim();
                factor = scale;
                unit = kind;
                break;
            }
        }
        Result<double> number = Interpret.Number(Fragments.Create(body));
        if (!number.Success)
        {
            // Failures carry the text as given, not the trimmed body.
            return Result<ErrorAllowance>.Fail(number.Error, text);
        }
        // For example, "5 milliunits" gives 5 × 1e-3 = 0.005, absolute, and "2 %" gives 0.02,
        // relative.
        double value = number.Value * factor;
        // Overflow to infinity, NaN and negative allowances are all refused with the same message.
        return double.IsNaN(value) || double.IsInfinity(value) || value < 0
            ? Result<ErrorAllowance>.Fail("The allowed error has to be zero or more.", text)
            : Result<ErrorAllowance>.Succeed(new ErrorAllowance(value, unit), text);
    }

    /// <summary>The outputs a sketch would write, each with what it stands for, both in a stable order.</summary>
    public static (string Code, SketchOutputKind? Kind)[] Outputs(this Consol.Sketch sketch)
    {
        Dictionary<string, SketchOutputKind?> kinds = new(StringComparer.OrdinalIgnoreCase);
        foreach ((ID id, SketchOutputKind kind) in Codeable(sketch))
        {
            foreach (string code in sketch.OutputsOf(id))
            {
                // The first sighting of a code records its kind, and a later sighting of the same
                // kind keeps it. A different kind sets null, and null then never equals a real
                // kind, so a code found mixed stays null for good.
                kinds[code] = !kinds.TryGetValue(code, out SketchOutputKind? known) || known == kind ? kind : null;
            }
        }
        // Codes are sorted case-insensitively, and each keeps the spelling it was first met with.
        return [.. kinds.Select(pair => (pair.Key, pair.Value)).OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)];
    }

    /// <summary>Whether an id names a solved entity or a measure, the things outputs fall to.</summary>
    public static bool IsCodeable(this Consol.Sketch sketch, ID id) =>
        sketch.Find(id) is { } entity ? entity is not Consol.Guide
            : sketch.FindConstraint(id) is Reference;

    /// <summary>Every entity and measure outputs may fall to, with what each stands for.</summary>
    private static IEnumerable<(ID Id, SketchOutputKind Kind)> Codeable(Consol.Sketch sketch)
    {
        foreach (Consol.Entity entity in sketch.Entities)
        {
            if (entity is not Consol.Guide)
            {
                // Every entity that is neither a guide nor a point counts as a curve.
                yield return (entity.Id, entity is Consol.Point ? SketchOutputKind.Point : SketchOutputKind.Curve);
            }
        }
        foreach (Reference reference in sketch.Constraints.OfType<Reference>())
        {
            yield return (reference.Id, reference.Measure.Kind.IsAngle() ? SketchOutputKind.Angle : SketchOutputKind.Number);
        }
    }

    /// <summary>The measures of the sketch carrying the code.</summary>
    public static IEnumerable<Reference> MeasuresCoded(this Consol.Sketch sketch, string code) =>
        sketch.Constraints.OfType<Reference>().Where(reference => sketch.HasCode(reference.Id, code));

    /// <summary>Whether a constraint of the kind applies to the selection and adds a dimension.</summary>
    public static bool CanMeasure(this Consol.Sketch sketch, ConstraintKind kind, IReadOnlyList<Consol.Entity> selection) =>
        Consol.Constrain.CanApply(sketch, kind, selection)
            && Consol.Constrain.Apply(sketch, kind, selection).Constraints.LastOrDefault() is Dimension;

    /// <summary>Adds a reference to the measure a constraint of the kind would dimension.</summary>
    public static Consol.Sketch AddMeasure(this Consol.Sketch sketch, ConstraintKind kind, IReadOnlyList<Consol.Entity> selection, out Reference measure)
    {
        // Apply runs only to read the constraint it would add last; the sketch it builds is thrown
        // away. When that constraint is not a Dimension this throws, and CanMeasure runs the same
        // test, so checking CanMeasure first avoids the throw.
        return sketch.Add(new Reference((Consol.Constrain.Apply(sketch, kind, selection).Constraints.LastOrDefault() is Dimension dimension
            ? dimension : throw new InvalidOperationException($"{kind} doesn't measure anything.")).Measure), out measure);
    }

    /// <summary>The curves of the sketch carrying the code.</summary>
    public static IEnumerable<Consol.Entity> CurvesCoded(this Consol.Sketch sketch, string code) =>
        sketch.Entities.Where(entity => entity is not Consol.Point && sketch.HasCode(entity.Id, code));

    /// <summary>The points of the sketch carrying the code, a spot once.</summary>
    public static IEnumerable<Consol.Point> PointsCoded(this Consol.Sketch sketch, string code)
    {
        HashSet<(int X, int Y)> spots = [];
        foreach (Consol.Point point in sketch.Entities.OfType<Consol.Point>())
        {
            // Add returns false for a spot already seen, so only the first point at each spot, in
            // entity order, is returned.
            if (sketch.HasCode(point.Id, code) && spots.Add(SketchChains.Spot(sketch, point)))
            {
                yield return point;
            }
        }
    }

    /// <summary>The same sketch with every output under one code going under another, or none; things already going under it keep theirs.</summary>
    public static Consol.Sketch RenameCode(this Consol.Sketch sketch, string from, string to)
    {
        string[] replacement = SplitCodes(to ?? string.Empty);
        // The codeable ids are fixed before the loop, since the sketch is replaced on each change.
        foreach ((ID id, _) in Codeable(sketch).ToArray())
        {
            string[] codes = sketch.OutputsOf(id);
            if (codes.Any(code => string.Equals(code, from, StringComparison.OrdinalIgnoreCase)))
            {
                // A code equal to the one being renamed is swapped for the replacement list, which
                // may be empty. A replacement the entity already carries collapses in WithOutputs,
                // so "a,b" renamed from a to b stores just "b".
                IEnumerable<string> carried = codes.SelectMany(code => string.Equals(code, from, StringComparison.OrdinalIgnoreCase)
                    ? replacement : [code]);
                // Codeable yields only codeable ids, so this never hits the exception in
                // WithOutputs.
                sketch = sketch.WithOutputs(id, string.Join(",", carried));
            }
        }
        return sketch;
    }

    /// <summary>Why typed codes can't be outputs of the edited sketch, or null if they can.</summary>
    public static string? CodesProblem(this Consol.Sketch edited, string typed)
    {
        string[] wanted = SplitCodes(typed ?? string.Empty);
        foreach (string code in wanted)
        {
            if (!Prose.IsVariableName(code, out string? rule))
            {
                return rule;
            }
        }
        // Typed codes are only rejected when they are already mixed across kinds in the edited
        // sketch.
        string[] clear = [.. edited.Outputs().Where(output => output.Kind is null).Select(output => output.Code)];
        foreach (string code in wanted)
        {
            if (clear.Contains(code, StringComparer.OrdinalIgnoreCase))
            {
                return $"'{code}' would code things of different kinds, such as curves and points, or lengths and angles.";
            }
        }
        return null;
    }

    /// <summary>What the sketch knows under a code, as keys to match again in another sketch: <c>measure</c> for a measure, <c>curve</c> or <c>spot</c> for a member.</summary>
    public static HashSet<string> Carrying(Consol.Sketch sketch, string code)
    {
        HashSet<string> carried = [];
        foreach (Reference reference in sketch.MeasuresCoded(code))
        {
            carried.Add($"measure {reference.Id}");
        }
        foreach (Consol.Entity entity in sketch.Entities)
        {
            if (sketch.HasCode(entity.Id, code))
            {
                if (entity is Consol.Point point)
                {
                    (int x, int y) = SketchChains.Spot(sketch, point);
                    // Points key on their spot, so coincident points count once, while curves and
                    // measures key on their id.
                    _ = carried.Add($"spot {x} {y}");
                }
                else
                {
                    _ = carried.Add($"curve {entity.Id}");
                }
            }
        }
        return carried;
    }

    private static bool HasCode(this Consol.Sketch sketch, Consol.ID id, string code) =>
        sketch.OutputsOf(id).Any(own => string.Equals(own, code, StringComparison.OrdinalIgnoreCase));

    /// <summary>Splits the names a sketch asks of its input, told apart by what they stand for.</summary>
    public static void Inputs(this Consol.Sketch sketch,
        out string[] numbers, out string[] angles, out string[] points, out string[] conflicts)
    {
        Dictionary<string, SketchInputKind?> kinds = new(StringComparer.OrdinalIgnoreCase);
        foreach ((string name, SketchInputKind kind) in sketch.Uses())
        {
            // This uses the same rule as Outputs: once a name is asked for as two kinds it stays
            // null and ends up among the conflicts.
            kinds[name] = !kinds.TryGetValue(name, out SketchInputKind? known)
                || known == kind ? kind : null;// a name asked for as two kinds is a conflict
        }
        string[] Named(SketchInputKind? kind) => [.. kinds.Where(pair => pair.Value == kind)
            .Select(pair => pair.Key).OrderBy(name => name, StringComparer.OrdinalIgnoreCase)];
        numbers = Named(SketchInputKind.Number);
        angles = Named(SketchInputKind.Angle);
        points = Named(SketchInputKind.Point);
        conflicts = Named(null);
    }

    /// <summary>Why a name can't be put on an entity of the sketch, or null if it could be.</summary>
    public static string? NameProblem(this Consol.Sketch sketch, Consol.ID id, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            // A blank name clears the name, which is always allowed.
            return null;
        }
        name = name.Trim();
        if (!Prose.IsVariableName(name, out string? rule))
        {
            return rule;
        }
        // The name has to read as a free variable in an expression.
        if (Expression.TryCreate(name) is not { } expression || !expression.Undeclareds.Contains(name))
        {
            return $"'{name}' already means something else in expressions.";
        }
        SketchInputKind kind = KindOf(sketch, id);
        // The entity's own current uses are left out, so renaming it is never checked against
        // itself.
        foreach ((string used, SketchInputKind asked) in sketch.Uses(except: id))
        {
            if (asked != kind && string.Equals(used, name, StringComparison.OrdinalIgnoreCase))
            {
                return $"'{used}' already names {Describe(asked)}, so it can't name {Describe(kind)} too.";
            }
        }
        return null;
    }

    /// <summary>What an input of the kind stands for, in words.</summary>
    private static string Describe(SketchInputKind kind) => kind is SketchInputKind.Angle ? "an angle"
        : kind == SketchInputKind.Point ? "a point" : "a distance";

    /// <summary>What an entity stands for, so that only the right input kinds may name it.</summary>
    internal static SketchInputKind KindOf(Consol.Sketch sketch, Consol.ID id) =>
        sketch.Find(id) is Consol.Point ? SketchInputKind.Point
            : sketch.FindConstraint(id) is Consol.Constraints.Dimension { Measure.Kind: var kind } && kind.IsAngle()
                ? SketchInputKind.Angle : SketchInputKind.Number;

    /// <summary>Every free name the sketch asks of its input, with what each asks of it.</summary>
    private static IEnumerable<(string Name, SketchInputKind Kind)> Uses(
        this Consol.Sketch sketch, ID except = default)
    {
        foreach ((Consol.ID id, string source, _) in Driven(sketch))
        {
            // Expressions that fail to parse add no inputs, and neither does the excluded id.
            if (id == except || Expression.TryCreate(source) is not { } expression)
            {
                continue;
            }
            SketchInputKind kind = KindOf(sketch, id);
            foreach (string undeclared in expression.Undeclareds)
            {
                yield return (undeclared, kind);
            }
        }
    }

    /// <summary>Every measure with the value the sketch gives it.</summary>
    public static IEnumerable<(Reference Reference, double Value)> Measurements(this Consol.Sketch sketch) =>
        sketch.Constraints.OfType<Reference>().Select(reference => (reference, reference.Measure.Evaluate(sketch)));

    // The ones each value in the sketch asks of: its expression, or its input's name.

    internal static IEnumerable<(Consol.ID, string, bool Driving)> Driven(Consol.Sketch sketch)
    {
        // Entity and constraint ids are both scanned, since either can carry an expression or a
        // name.
        foreach (Consol.ID id in sketch.Entities.Select(entity => entity.Id).Concat(sketch.Constraints.Select(constraint => constraint.Id)))
        {
            if (sketch.ExpressionOf(id) is { } expression)
            {
                // An expression is reported with Driving false, and a driving name with true.
                // DrivingName already yields null when an expression exists, so each id is
                // reported at most once.
                yield return (id, expression, false);
            }
            else if (sketch.DrivingName(id) is { } name)
            {
                yield return (id, name, true);
            }
        }
    }
}
