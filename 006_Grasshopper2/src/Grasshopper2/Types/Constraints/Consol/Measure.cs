/*
 * Measure names a geometric quantity of sketch entities (distance, horizontal or vertical offset,
 * length, radius, angle, sweep, intercept) without holding the target number. Static factories
 * pick a sealed nested subclass, and most of them check the entity types in their constructors.
 * Each subclass computes its Dual result through Value from a Reader. Evaluate wraps a Sketch in a
 * fresh Reader and returns the plain number, while solving code combines Weight, Period, Wrap,
 * Inverse and CanBeInfinite with that same Value. Angles and sweeps come out in degrees, and all
 * other kinds come out in sketch units.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

using Grasshopper2.Types.Constraints.Consol.Constraints;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints.Consol
{
  // what a constraint holds onto - the shape of it, not the numbers

  abstract class Measure
  {
    public static Measure Distance(Point first, Point second) { return new DistanceMeasure(first, second); }
    public static Measure Width(Point first, Point second) { return new OffsetMeasure(MeasureKind.Width, first, second); }
    public static Measure Height(Point first, Point second) { return new OffsetMeasure(MeasureKind.Height, first, second); }
    public static Measure Length(Entity curve) { return new LengthMeasure(curve); }
    public static Measure Radius(Entity curve) { return new RadiusMeasure(curve); }
    public static Measure Angle(Entity first, Entity second) { return new AngleMeasure(first, second); }
    public static Measure Angle(Entity directed) { return new OwnAngleMeasure(directed); }
    public static Measure Sweep(Entity curve) { return new SweepMeasure(curve); }
    public static Measure Intercept(Guide guide) { return new InterceptMeasure(guide); }

    public MeasureKind Kind { get; }
    public ImmutableArray<Entity> Entities { get; }

    // --- solving -----------------------------------------------------------------

    internal double Weight(Reader reader)
    {
      // Angle and sweep values are in degrees, so they are scaled by reader.Scale·π/180 to make
      // their errors comparable to lengths. For example, a Scale of 10 weighs one degree as about
      // 0.1745, while every other kind weighs 1.
      if (Kind != MeasureKind.Angle && Kind != MeasureKind.Sweep)
        return 1.0;

      return reader.Scale * Math.PI / 180.0;
    }

    internal virtual double Period => 0.0;

    // a bend's radius runs off to infinity as it straightens out
    internal virtual bool CanBeInfinite => false;

    /// <summary>
    /// The default is the plain reciprocal of Value. RadiusMeasure overrides it to return curvature
    /// directly, so the solver can use this for quantities that run to infinity.
    /// </summary>
    internal virtual Dual Inverse(Reader reader) => 1.0 / Value(reader);

    internal static Dual Wrap(Dual error, double period)
    {
      // A period of zero or less, the default from Period, leaves the error untouched.
      if (period <= 0.0)
        return error;

      // This subtracts the nearest whole number of periods. With a period of 360, an error of 350
      // rounds 0.97 to 1 and becomes -10, so nearly equal angles are not pushed the long way
      // round.
      return error - period * Math.Round(error.Value / period);
    }

    private protected Measure(MeasureKind kind, params Entity[] entities)
    {
      Kind = kind;
      // Entities keep the argument order, and IsOwnAngle and IsPinned both read Entities[0].
      Entities = ImmutableArray.Create(entities);
    }

    // --- evaluating --------------------------------------------------------------

    public double Evaluate(Sketch sketch)
    {
      return Value(new Reader(sketch)).Value;
    }

    internal abstract Dual Value(Reader reader);

    // --- shared help -------------------------------------------------------------

    internal static bool IsRound(Entity entity)
    {
      return entity is Circle || entity is Arc || entity is Bend;
    }

    internal static bool IsDirected(Entity entity)
    {
      return entity is Line || entity is Guide;
    }

    internal static bool HasLength(Entity entity)
    {
      return entity is Line || IsRound(entity);
    }

    // the angle a guide has measured all by itself
    internal static bool IsOwnAngle(Measure measure, Guide guide)
    {
      // OwnAngleMeasure and AngleMeasure share the Angle kind, so the single-entity count is what
      // tells them apart. The match is by Id, not by reference.
      return measure.Kind == MeasureKind.Angle
        && measure.Entities.Length == 1
        && measure.Entities[0].Id == guide.Id;
    }

    public static bool IsPinned(Sketch sketch, Guide guide)
    {
      // This is true when any Dimension in the sketch holds an Intercept measure on this guide,
      // matched by Id.
      return sketch.Constraints.Any(constraint =>
        constraint is Dimension dimension && dimension.Measure.Kind == MeasureKind.Intercept
        && dimension.Measure.Entities[0].Id == guide.Id);
    }

    private static Dual Turn(DualVector from, DualVector to)
    {
      var turn = DualVector.Angle(from, to);
      // This maps the angle into (0, 2π], so a zero turn counts as a full turn and a result of
      // -π/2 becomes 3π/2.
      return turn.Value > 0.0 ? turn : turn + 2.0 * Math.PI;
    }

    private static Dual Degrees(Dual radians)
    {
      return radians * (180.0 / Math.PI);
    }

    // --- the kinds ---------------------------------------------------------------

    sealed class OffsetMeasure : Measure
    {
      private readonly Point _first;
      private readonly Point _second;

      public OffsetMeasure(MeasureKind kind, Point first, Point second) : base(kind, first, second)
      {
        _first = first;
        _second = second;
      }

      internal override Dual Value(Reader reader)
      {
        // The offset is signed as second minus first, so it is negative when the second point lies
        // left of or below the first.
        return Kind == MeasureKind.Width
          ? reader[_second.X] - reader[_first.X]
          : reader[_second.Y] - reader[_first.Y];
      }
    }

    sealed class DistanceMeasure : Measure
    {
      private readonly Point _first;
      private readonly Point _second;

      public DistanceMeasure(Point first, Point second) : base(MeasureKind.Distance, first, second)
      {
        _first = first;
        _second = second;
      }

      internal override Dual Value(Reader reader)
      {
        return (reader.Location(_second) - reader.Location(_first)).Length;
      }
    }

    sealed class LengthMeasure : Measure
    {
      private readonly Entity _curve;

      public LengthMeasure(Entity curve) : base(MeasureKind.Length, curve)
      {
        if (!(curve is Line) && !IsRound(curve))
          throw new ArgumentException("Only lines, circles, arcs and bends have a length.", nameof(curve));

        _curve = curve;
      }

      internal override Dual Value(Reader reader)
      {
        switch (_curve)
        {
          case Line line:
            // A line's length is the length of its direction vector as read by Reader.
            return reader.Direction(line).Length;

          case Circle circle:
            return 2.0 * Math.PI * reader[circle.Radius];

          case Arc arc:
          {
            var centre = reader.Location(arc.Centre);
            // Arc length is the radius times the counter-clockwise turn from start to end about
            // the centre, and the turn lies in (0, 2π].
            return reader.Radius(arc) * Turn(reader.Location(arc.Start) - centre, reader.Location(arc.End) - centre);
          }
        }

        var bend = (Bend)_curve;
        var b = reader[bend.Bulge];
        var b2 = b * b;
        // The ratio of arc length to chord for bulge b is atan(b)(1+b²)/b. Near b = 0 this would
        // divide by almost nothing, so its series 1 + 2b²/3 - 2b⁴/15 is used instead. For example,
        // b = 1 gives π/2, which is a semicircle's arc over its diameter.
        var ratio = Math.Abs(b.Value) < 1e-3
          ? 1.0 + (2.0 / 3.0) * b2 - b2 * b2 * (2.0 / 15.0)
          : Dual.Atan(b) * (1.0 + b2) / b;

        return reader.Chord(bend).Length * ratio;
      }
    }

    sealed class RadiusMeasure : Measure
    {
      private readonly Entity _curve;

      public RadiusMeasure(Entity curve) : base(MeasureKind.Radius, curve)
      {
        if (!IsRound(curve))
          throw new ArgumentException("Only circles, arcs and bends have a radius.", nameof(curve));

        _curve = curve;
      }

      internal override bool CanBeInfinite => _curve is Bend;

      internal override Dual Value(Reader reader)
      {
        switch (_curve)
        {
          case Circle circle: return reader[circle.Radius];
          case Arc arc: return reader.Radius(arc);
        }

        // For a bend, the radius is the reciprocal of its absolute curvature, so Inverse below
        // avoids this division.
        return 1.0 / Dual.Abs(reader.Curvature(_curve));
      }

      internal override Dual Inverse(Reader reader)
      {
        // An arc or circle also reads its curvature here rather than using 1/radius.
        return Dual.Abs(reader.Curvature(_curve));
      }
    }

    sealed class AngleMeasure : Measure
    {
      private readonly Entity _first;
      private readonly Entity _second;

      public AngleMeasure(Entity first, Entity second) : base(MeasureKind.Angle, first, second)
      {
        if (!IsDirected(first) || !IsDirected(second))
          throw new ArgumentException("Angles are measured between lines and guides.");

        _first = first;
        _second = second;
      }

      /// <summary>
      /// A period of 360 lets Wrap fold degree errors across the full turn.
      /// </summary>
      internal override double Period => 360.0;

      internal override Dual Value(Reader reader)
      {
        return Degrees(DualVector.Angle(reader.Direction(_first), reader.Direction(_second)));
      }
    }

    sealed class OwnAngleMeasure : Measure
    {
      private readonly Entity _directed;

      public OwnAngleMeasure(Entity directed) : base(MeasureKind.Angle, directed)
      {
        if (!IsDirected(directed))
          throw new ArgumentException("Only lines and guides have an angle of their own.", nameof(directed));

        _directed = directed;
      }

      internal override double Period => 360.0;

      internal override Dual Value(Reader reader)
      {
        // The angle of its own is measured from the positive x axis to the entity's direction.
        return Degrees(DualVector.Angle(new DualVector(1.0, 0.0), reader.Direction(_directed)));
      }
    }

    sealed class InterceptMeasure : Measure
    {
      private readonly Guide _guide;

      public InterceptMeasure(Guide guide) : base(MeasureKind.Intercept, guide)
      {
        _guide = guide;
      }

      internal override Dual Value(Reader reader)
      {
        return reader[_guide.Intercept];
      }
    }

    sealed class SweepMeasure : Measure
    {
      private readonly Entity _curve;

      public SweepMeasure(Entity curve) : base(MeasureKind.Sweep, curve)
      {
        if (!(curve is Arc) && !(curve is Bend))
          throw new ArgumentException("Only arcs and bends have a sweep.", nameof(curve));

        _curve = curve;
      }

      internal override Dual Value(Reader reader)
      {
        if (_curve is Arc arc)
        {
          var centre = reader.Location(arc.Centre);
          // An arc's sweep is its start-to-end turn in degrees, in (0, 360].
          return Degrees(Turn(reader.Location(arc.Start) - centre, reader.Location(arc.End) - centre));
        }

        // A bend sweeps 4·atan|b| regardless of the bulge sign, so b = 1 gives 180 degrees, which
        // matches the semicircle in the length ratio above.
        return Degrees(4.0 * Dual.Atan(Dual.Abs(reader[((Bend)_curve).Bulge])));
      }
    }
  }
}
