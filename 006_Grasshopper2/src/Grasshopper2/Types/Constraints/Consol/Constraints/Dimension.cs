using System;
using System.Collections.Immutable;

namespace Grasshopper2.Types.Constraints.Consol.Constraints
{
  /// <summary>A tracked measurement the sketch has to keep at a value.</summary>
  internal sealed class Dimension : Constraint, IDimension
  {
    public Dimension(Measure measure, double value)
    {
      Measure = measure;
      Value = value;
    }

    /// <summary>A dimension holding a measure at the value it has in the sketch now.</summary>
    public static Dimension Current(Sketch sketch, Measure measure)
    {
      // A measure can be NaN or infinite, as a straight bend's radius is; the throw stops it from
      // becoming a target.
      var value = measure.Evaluate(sketch);

      if (double.IsNaN(value) || double.IsInfinity(value))
        throw new InvalidOperationException("That has no finite value right now; a straight bend has no radius, for instance.");

      return new Dimension(measure, value);
    }

    public Measure Measure { get; }
    public double Value { get; private set; }
    public override ImmutableArray<Entity> Entities => Measure.Entities;
    public override int Count => 1;

    /// <summary>The same measure held at another value.</summary>
    public Constraint WithValue(double value)
    {
      // A shallow copy, so the replacement shares the Measure and keeps the Id.
      var replacement = (Dimension) MemberwiseClone();
      replacement.Value = value;
      return replacement;
    }

    public override ImmutableArray<Dual> Evaluate(Reader reader)
    {
      // An infinite measure pressed against a finite target drives a denominator to zero, so a measure with a
      // singular point is worked with as its inverse instead.
      if (Measure.CanBeInfinite)
        return ImmutableArray.Create(Value * (Measure.Inverse(reader) * Value - 1));

      // Wrap folds periodic measures such as angles into one period, so that 359° against 1°
      // counts as a small residual.
      return ImmutableArray.Create(Grasshopper2.Types.Constraints.Consol.Measure.Wrap(Measure.Value(reader) - Value, Measure.Period) * Measure.Weight(reader));
    }
  }
}
