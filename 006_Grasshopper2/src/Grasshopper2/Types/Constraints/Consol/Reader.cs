using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>
/// Reads a sketch's values; a constraint is evaluated against a reader and knows nothing of the
/// value vector or of the solver. A reader marks one of the movable roots as its perturbation, so
/// the Jacobian is read off by the same evaluation as the value.
/// </summary>
internal readonly partial struct Reader
{
    private readonly double[] _values;
    private readonly ImmutableArray<int> _roots;
    private readonly int _seed;

    /// <summary>Reads a sketch's own values, for the diagnostics that need no differentiation.</summary>
    public Reader(Sketch sketch)
        : this(sketch.CopyValues(), sketch.Roots, sketch.CharacteristicLength)
    {
    }

    internal Reader(double[] values, ImmutableArray<int> roots, double scale, int seed = -1)
    {
        // The array is shared, not copied, so the reader sees the solver's moves as they happen.
        _values = values;
        _roots = roots;
        // A seed of -1 matches no root, so every derivative reads zero.
        _seed = seed;
        Scale = scale;
    }

    /// <summary>The characteristic scale of the solve, a length.</summary>
    public double Scale { get; }

    /// <summary>The location an entity's slots hold.</summary>
    public DualVector Location(Point point) => new DualVector(this[point.X], this[point.Y]);

    /// <summary>The direction a line stands at, from its start to its end.</summary>
    public DualVector Direction(Line line) => Location(line.End) - Location(line.Start);

    /// <summary>The point a guide passes through.</summary>
    public DualVector Anchor(Guide guide) => guide.Axis == GuideAxis.Vertical
        ? new DualVector(this[guide.Intercept], (Dual)0.0)
        : new DualVector((Dual)0.0, this[guide.Intercept]);

    /// <summary>The direction a guide stands at, its angle given in degrees.</summary>
    public DualVector Direction(Guide guide)
    {
        // The angle slot holds degrees, so it is converted to radians here, with the derivative
        // carried through.
        var radians = this[guide.Angle] * (Dual)(System.Math.PI / 180);
        var cos = Dual.Cos(radians);
        var sin = Dual.Sin(radians);

        return guide.Axis == GuideAxis.Vertical
            ? new DualVector(-sin, cos)
            : new DualVector(cos, sin);
    }

    /// <summary>The direction a directed entity runs in.</summary>
    public DualVector Direction(Entity directed) => directed switch
    {
        Line line => Direction(line),
        Guide guide => Direction(guide),
        _ => throw new System.ArgumentException("Only lines and guides have a direction.", nameof(directed)),
    };

    /// <summary>The chord of a bend, from its start to its end.</summary>
    public DualVector Chord(Bend arc) => Location(arc.End) - Location(arc.Start);

    /// <summary>The midpoint of a bend, off its chord's midpoint by the bulge.</summary>
    public DualVector Middle(Bend arc)
    {
        var start = Location(arc.Start);
        var end = Location(arc.End);

        // A bulge of 1 puts the middle half a chord off the chord's midpoint, along the chord's
        // perpendicular.
        return (Dual)0.5 * (start + end) + (Dual)0.5 * this[arc.Bulge] * (end - start).Perp();
    }

    /// <summary>The midpoint of an arc, half way round from its start to its end.</summary>
    public DualVector Middle(Arc arc)
    {
        var centre = Location(arc.Centre);
        var radial = Location(arc.Start) - centre;
        var sweep = DualVector.Angle(radial, Location(arc.End) - centre);
        // A zero or negative sweep is taken the long way round, so coincident start and end give a
        // full turn.
        if (sweep.Value <= 0)
            sweep += (Dual)(2 * System.Math.PI);

        var half = (Dual)0.5 * sweep;
        var cos = Dual.Cos(half);
        var sin = Dual.Sin(half);

        return centre + new DualVector(cos * radial.X - sin * radial.Y, sin * radial.X + cos * radial.Y);
    }

    /// <summary>The midpoint of a line, an arc or a bend.</summary>
    public DualVector Middle(Entity curve)
    {
        return curve switch
        {
            Line line => (Dual)0.5 * (Location(line.Start) + Location(line.End)),
            Arc circular => Middle(circular),
            Bend bulged => Middle(bulged),
            _ => throw new System.ArgumentException("Only lines, arcs and bends have a middle.", nameof(curve)),
        };
    }

    /// <summary>
    /// The tangent where a bend leaves its start; it is not of unit length, so it stays defined at
    /// zero bulge.
    /// </summary>
    public DualVector StartTangent(Bend arc)
    {
        var chord = Chord(arc);
        var bulge = this[arc.Bulge];

        // At zero bulge this is the chord itself, and at a bulge of 1 it is 2 times the chord's
        // perpendicular.
        return ((Dual)1.0 - bulge * bulge) * chord + (Dual)2.0 * bulge * chord.Perp();
    }

    /// <summary>The tangent where a bend comes to its end; it is not of unit length.</summary>
    public DualVector EndTangent(Bend arc)
    {
        var chord = Chord(arc);
        var bulge = this[arc.Bulge];

        return ((Dual)1.0 - bulge * bulge) * chord - (Dual)2.0 * bulge * chord.Perp();
    }

    /// <summary>The curvature of a bend at any of its points, its sign from the sense the arc bows to.</summary>
    public Dual Curvature(Bend arc)
    {
        var bulge = this[arc.Bulge];

        // A bend with a zero-length chord divides by zero here.
        return (Dual)(-4.0) * bulge / (Chord(arc).Length * ((Dual)1.0 + bulge * bulge));
    }

    /// <summary>The radius of an arc, from its centre to its start.</summary>
    public Dual Radius(Arc arc) => (Location(arc.Start) - Location(arc.Centre)).Length;

    /// <summary>The curvature of a circle, arc or bend.</summary>
    public Dual Curvature(Entity curve)
    {
        return curve switch
        {
            Circle circle => (Dual)1.0 / this[circle.Radius],
            Arc circular => (Dual)1.0 / Radius(circular),
            Bend bulged => Curvature(bulged),
            _ => throw new System.ArgumentException("Only circles, arcs and bends have a curvature.", nameof(curve)),
        };
    }

    /// <summary>The direction a line, arc or bend runs at its start or at its end.</summary>
    public DualVector Heading(Entity curve, bool atStart)
    {
        if (curve is Line line)
            return Direction(line);

        if (curve is Arc circular)
        {
            var end = atStart ? circular.Start : circular.End;
            // The radial is turned to the perpendicular, and its length equals the radius.
            return (Location(end) - Location(circular.Centre)).Perp();
        }

        if (curve is Bend bulged)
            return atStart ? StartTangent(bulged) : EndTangent(bulged);

        throw new System.ArgumentException("Only lines, arcs and bends have ends.", nameof(curve));
    }

    /// <summary>The generalised circle that carries a line, guide, circle, arc or bend.</summary>
    public GeneralisedCircle Carrier(Entity curve)
    {
        if (curve is Line line)
        {
            var inverses = (Dual)0.0;
            var inverseRadius = (Dual)0.0;
            var direction = Direction(line).Unit();
            var normal = -direction.Perp();

            // A line's carrier has zero curvature terms, so only its point and unit normal matter.
            return new GeneralisedCircle(Location(line.Start), inverseRadius, normal, inverses);
        }

        if (curve is Guide guide)
        {
            var inverses = (Dual)0.0;
            var inverseRadius = (Dual)0.0;
            var direction = Direction(guide);
            var normal = -direction.Perp();

            return new GeneralisedCircle(Anchor(guide), inverseRadius, normal, inverses);
        }

        if (curve is Circle circle)
        {
            var radius = this[circle.Radius];
            // The carrier stores half the inverse radius and minus half the radius; a radius of 2
            // gives 0.25 and -1.
            var inverseRadius = (Dual)0.5 / radius;
            var halfRadius = (Dual)0.5 * radius;

            return new GeneralisedCircle(Location(circle.Centre), inverseRadius, DualVector.Zero, -halfRadius);
        }

        if (curve is Arc circular)
        {
            var radius = Radius(circular);
            var inverseRadius = (Dual)0.5 / radius;
            var halfRadius = (Dual)0.5 * radius;

            return new GeneralisedCircle(Location(circular.Centre), inverseRadius, DualVector.Zero, -halfRadius);
        }

        if (curve is Bend bulged)
        {
            var middle = Middle(bulged);
            var inverseRadius = (Dual)0.5 * Curvature(bulged);
            var direction = Chord(bulged).Unit();
            var normal = -direction.Perp();

            // The bend's carrier passes through its middle, with half its signed curvature, so at
            // zero bulge it becomes the chord line.
            return new GeneralisedCircle(middle, inverseRadius, normal, (Dual)0.0);
        }

        throw new System.ArgumentException("Points have no carrier curve.", nameof(curve));
    }
}
