using Grasshopper2.Types.Constraints.Consol.Constraints;
using System;
using System.Collections.Generic;
using System.Linq;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints.Consol {
  /// <summary>
  /// The whole surface: which constraint a selection asks for, and building it.
  /// </summary>
  static class Constrain {
    /// <summary>
    /// Whether a constraint of this kind fits the selection.
    /// </summary>
    public static bool CanApply(Sketch sketch, ConstraintKind kind, IReadOnlyList<Entity> selection) {
      return Build(sketch, kind, selection) is not null;
    }

    /// <summary>
    /// Applies a constraint of this kind to the selection, which must fit it.
    /// </summary>
    public static Sketch Apply(Sketch sketch, ConstraintKind kind, IReadOnlyList<Entity> selection) {
      return Build(sketch, kind, selection)
        ?? throw new InvalidOperationException($"{kind} doesn't fit this selection.");
    }

    // The sketch with the constraint this kind asks for added, or nothing when the
    // selection doesn't fit: many kinds depend on what else is selected.
    static Sketch? Build(Sketch sketch, ConstraintKind kind, IReadOnlyList<Entity> selection) {
      // Duplicates are dropped first, so selecting the same entity twice counts once and every
      // count check below sees distinct members only.
      var entities = selection.Distinct().ToArray();
      var points = entities.OfType<Point>().ToArray();
      var lines = entities.OfType<Line>().ToArray();
      var guides = entities.OfType<Guide>().ToArray();

      // Directed members are the ones parallel, perpendicular and angle work on; the filters below
      // also require at least one of them to be a line.
      var oriented = entities.Where(Measure.IsDirected).ToArray();
      var lengthed = entities.Where(e => e is not Point).ToArray();
      int count = entities.Length;

      switch (kind) {
      case ConstraintKind.Horizontal:
        if (count == 1 && lines.Length == 1) {
          return sketch.Add(new Horizontal(lines[0]));
        }
        // Two points that already resolve to the same slots would give a degenerate constraint, so
        // they are refused here and for distance and coincidence too.
        if (count == 2 && points.Length == 2 && !Same(sketch, points[0], points[1])) {
          return sketch.Add(new Horizontal(points[0], points[1]));
        }
        break;

      case ConstraintKind.Vertical:
        if (count == 1 && lines.Length == 1) {
          return sketch.Add(new Vertical(lines[0]));
        }
        if (count == 2 && points.Length == 2 && !Same(sketch, points[0], points[1])) {
          return sketch.Add(new Vertical(points[0], points[1]));
        }
        break;

      case ConstraintKind.Width:
      case ConstraintKind.Height:
        // Width and height take either one line, measured end to end, or exactly two points; any
        // other selection fits neither.
        if (!Pair(sketch, entities, out var first, out var second)) {
          return null;
        }

        var measure = kind == ConstraintKind.Width ? Measure.Width(first, second)
                                                  : Measure.Height(first, second);
        // Both directions are built so the dimension starts non-negative: with the first point 3
        // to the right of the second, the width is -3 and the flipped measure, +3, is kept
        // instead.
        return Add(sketch, Positive(sketch, measure, kind == ConstraintKind.Width ? Measure.Width(second, first)
                                                                                  : Measure.Height(second, first)));

      case ConstraintKind.Distance:
        if (count == 2 && points.Length == 2 && !Same(sketch, points[0], points[1])) {
          return Add(sketch, Measure.Distance(points[0], points[1]));
        }
        if (count == 1 && lengthed.Length == 1 && Measure.HasLength(lengthed[0])) {
          return Add(sketch, Measure.Length(lengthed[0]));
        }
        break;

      case ConstraintKind.Radius:
        if (count == 1 && Measure.IsRound(entities[0])) {
          return Add(sketch, Measure.Radius(entities[0]));
        }
        break;

      case ConstraintKind.Sweep:
        if (count == 1 && entities[0] is Arc or Bend) {
          return Add(sketch, Measure.Sweep(entities[0]));
        }
        break;

      case ConstraintKind.Fix:
        // Any number of points and guides
        if (count > 0 && points.Length + guides.Length == count) {
          // Points whose X slot is already fixed and guides already pinned are skipped, so
          // applying Fix twice adds nothing.
          var free = points.Where(p => !sketch.IsFixed(p.X)).ToArray();
          var live = guides.Where(g => !Measure.IsPinned(sketch, g)).ToArray();
          // When everything selected is already held, nothing is added and the kind reports that
          // it doesn't fit.
          if (free.Length == 0 && live.Length == 0) {
            return null;
          }

          var grown = free.Aggregate(sketch, (s, p) => s.Add(new Fix(p)));
          // A guide is fixed by a dimension on its intercept at the value it has now, read from
          // the sketch built so far.
          return live.Aggregate(grown, (s, g) => s.Add(Constraints.Dimension.Current(s, Measure.Intercept(g))));
        }
        break;

      case ConstraintKind.Coincident:
        if (count == 2 && points.Length == 2 && !Same(sketch, points[0], points[1])) {
          return sketch.Add(new Coincident(points[0], points[1]));
        }
        // A point taken onto a curve lies anywhere along it
        if (count == 2 && points.Length == 1) {
          // With two distinct entities and one point, the other is the single non-point, so
          // lengthed[0] is that curve.
          return sketch.Add(new On(points[0], lengthed[0]));
        }
        break;

      case ConstraintKind.Concentric:
        // At most one point may be selected, and every non-point must be round, so a point with a
        // circle or two round curves both fit.
        if (count == 2 && points.Length <= 1 && lengthed.All(Measure.IsRound)) {
          return sketch.Add(new Concentric(entities[0], entities[1]));
        }
        break;

      case ConstraintKind.Parallel:
        if (count == 2 && oriented.Length == 2 && lines.Length != 0) {
          return sketch.Add(new ParallelLines(oriented[0], oriented[1]));
        }
        break;

      case ConstraintKind.Perpendicular:
        if (count == 2 && oriented.Length == 2 && lines.Length != 0) {
          return sketch.Add(new Perpendicular(oriented[0], oriented[1]));
        }
        break;

      case ConstraintKind.Angle:
        if (count == 1 && oriented.Length == 1) {
          return Add(sketch, Measure.Angle(oriented[0]));
        }
        if (count == 2 && oriented.Length == 2 && lines.Length != 0) {
          // The order of the two directed members is chosen so the angle starts non-negative, as
          // for width and height.
          return Add(sketch, Positive(sketch, Measure.Angle(oriented[0], oriented[1]), Measure.Angle(oriented[1], oriented[0])));
        }
        break;

      case ConstraintKind.Tangent:
        if (count == 2 && lengthed.Length == 2) {
          // Curves meeting at an end join smoothly; otherwise, unless both are
          // directed, the nearest tangency is taken
          if (SharesEnd(sketch, lengthed[0], lengthed[1])) {
            return sketch.Add(Smooth.Create(sketch, lengthed[0], lengthed[1]));
          }
          // Two directed members that share no end are refused rather than given a nearest
          // tangency.
          if (oriented.Length == 2) {
            return null;
          }
          return sketch.Add(Constraints.Tangent.Nearest(sketch, lengthed[0], lengthed[1]));
        }

        // A single point joins smoothly the two curves that end at it
        if (count == 1 && points.Length == 1) {
          var ends = sketch.Entities.Where(e => Ends(e).Any(end => Same(sketch, end, points[0]))).ToArray();
          // Only exactly two curves ending at the point can be joined; zero, one or three or more
          // give no constraint.
          return ends.Length == 2 ? sketch.Add(Smooth.Create(sketch, ends[0], ends[1])) : null;
        }
        break;

      case ConstraintKind.Equal:
        // Curves are made equal in length, or in radius when all of them are round
        if (count >= 2 && lengthed.Length == count && lengthed.All(Measure.HasLength)) {
          // Radius is used only when every curve is round; one straight member among them makes it
          // a length equality.
          return Equalise(sketch, lengthed.All(Measure.IsRound) ? MeasureKind.Radius : MeasureKind.Length, lengthed);
        }
        break;

      case ConstraintKind.Midpoint:
        // Of two selected entities with one point, lengthed[0] is the other one; only lines, arcs
        // and bends have a midpoint here.
        if (count == 2 && points.Length == 1 && lengthed[0] is Line or Arc or Bend) {
          return sketch.Add(new Midpoint(points[0], lengthed[0]));
        }
        break;
      }

      return null;
    }

    // Added only if its present value is a finite number, which the dimension then keeps.
    static Sketch? Add(Sketch sketch, Measure measure) {
      double present = measure.Evaluate(sketch);
      // A NaN or infinite present value, as from a zero-length direction, would make a dimension
      // the solver can't hold, so none is added.
      if (double.IsNaN(present) || double.IsInfinity(present)) {
        return null;
      }

      return sketch.Add(new Dimension(measure, present));
    }

    // The value stays positive: a measure whose present value is negative is taken
    // the other way round instead.
    static Measure Positive(Sketch sketch, Measure measure, Measure flipped) {
      return measure.Evaluate(sketch) < 0 ? flipped : measure;
    }

    // The two points a width or a height measures between, taken from a line or two points
    static bool Pair(Sketch sketch, Entity[] entities, out Point first, out Point second) {
      // The outs must be assigned on every path; the origin is a placeholder only returned
      // alongside false.
      first = second = sketch.Origin;

      if (entities.Length == 1 && entities[0] is Line line) {
        first = line.Start;
        second = line.End;
      }
      else if (entities.Length == 2 && entities[0] is Point a && entities[1] is Point b) {
        first = a;
        second = b;
      }
      else {
        return false;
      }

      return !Same(sketch, first, second);
    }

    // Every equal constraint the curves touch is taken apart and rebuilt as one
    // Equal between them all.
    static Sketch Equalise(Sketch sketch, MeasureKind kind, Entity[] curves) {
      var set = new List<Entity>(curves);
      // The query is materialised first because the sketch is replaced inside the loop. Curves
      // from each removed Equal join the set, so the result merges every group touched; the set
      // may hold a curve more than once.
      foreach (var equal in sketch.Constraints.OfType<Equal>().Where(e => e.Curves.Any(set.Contains)).ToArray()) {
        set.AddRange(equal.Curves);
        sketch = sketch.Remove(equal);
      }

      return sketch.Add(new Equal(kind, set));
    }

    // Whether two points resolve to the same slots for both coordinates.
    static bool Same(Sketch sketch, Point a, Point b)
      => sketch.Root(a.X) == sketch.Root(b.X) && sketch.Root(a.Y) == sketch.Root(b.Y);

    // Whether two curves meet at an end
    static bool SharesEnd(Sketch sketch, Entity a, Entity b)
      => Ends(a).Any(p => Ends(b).Any(q => Same(sketch, p, q)));

    static Point[] Ends(Entity entity) => entity switch {
      Line line => new[] { line.Start, line.End },
      Arc arc => new[] { arc.Start, arc.End },
      Bend bend => new[] { bend.Start, bend.End },
      _ => Array.Empty<Point>(),
    };
  }
}
