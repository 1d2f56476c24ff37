/*
 * Works a sketch toward the dimension values and point locations its driven expressions ask for.
 * Each expression becomes a dimension target or a point location, and radius or length targets
 * near zero first collapse their curves to points. Carry then moves joined geometry toward the
 * driven points to give a close start. The solve steps the dimensions in 1, 4, then 16 stages from
 * that same start and keeps the lowest residual, dragging the driven points when fixed drift is
 * allowed and nothing converged. Curves left with no size are collapsed and re-solved, and the
 * shared CollapseRecord becomes the solution's note.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Threading;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Circle = Grasshopper2.Types.Constraints.Consol.Circle;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;
using Line = Grasshopper2.Types.Constraints.Consol.Line;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>
  /// Solves a sketch for the dimension values and point locations its driven inputs ask for.
  /// </summary>
  static class SketchSolving
  {
    /// <summary>Numbers of steps tried in turn to reach the asked values.</summary>
    static readonly int[] Stages = { 1, 4, 16 };

    public static SketchSolution Solve(this Sketch sketch, Expressions.Resolver inputs, SolveOptions options, CancellationToken cancellationToken)
    {
      // Swapping null for the empty resolver means Has and TryEvaluate always receive an instance.
      inputs ??= Expressions.Resolver.Empty;

      var problems = ImmutableArray.CreateBuilder<string>();
      var sets = new List<(ID id, double current, double target)>();
      // Keyed by the root of the point's x variable, so two driven points sharing that root keep
      // only the last location written.
      var locations = new Dictionary<int, (Point point, double x, double y)>();

      // Each input that differs from what the sketch already holds. An optional
      // input that isn't there is skipped; an expression that will not evaluate is
      // reported.
      foreach (var (id, expression, optional) in SketchConventions.Driven(sketch).ToArray())
      {
        cancellationToken.ThrowIfCancellationRequested();
        // An optional input missing from the resolver leaves that dimension or point as the sketch
        // already has it.
        if (optional && !Has(inputs, expression)) continue;

        var name = SketchConventions.NameOf(sketch, id) ?? expression;
        if (sketch.FindConstraint(id) is IDimension dimension)
        {
          if (!TryNumber(expression, inputs, out var value, out var problem))
            problems.Add("Dimension '" + name + "': " + problem);
          else if (value != dimension.Value)
            sets.Add((id, dimension.Value, value));
          continue;
        }

        if (sketch.Find(id) is Point point)
        {
          if (!TryPoint(expression, inputs, out var location, out var problem))
            problems.Add("Point '" + name + "': " + problem);
          else if (!sketch.IsOrigin(point.X))
            locations[sketch.Root(point.X)] = (point, location.X, location.Y);
        }
      }

      // Curves whose radius or length is asked to be zero are collapsed to points
      // before solving.
      var record = new CollapseRecord();
      // The collapsed sketch replaces the input sketch from here on, and the record starts
      // collecting the curves counted and the dimensions blamed.
      sketch = CollapseZeroSizes(sketch, sets, record);

      // Points that were collapsed away are no longer carried.
      var carried = locations.Values
        .Where(item => sketch.Find(item.point.Id) is Point)
        .ToArray();
      var basis = Carry(sketch, carried);

      SolveResult solved = null;
      // Every attempt restarts from basis rather than from the previous attempt's result. The loop
      // stops at the first converged attempt, or after one pass when there is nothing to step, so
      // solved is set by the time the loop ends.
      foreach (var stages in Stages)
      {
        var result = SolveInStages(basis, sets, stages, options, cancellationToken);
        if (solved is null || result.Residual < solved.Residual) solved = result;
        if (result.Converged || sets.Count == 0) break;
      }

      // If the solve failed and fixed points may drift, drag the driven points
      // instead and report how far each ended up from its input.
      var notes = ImmutableArray.CreateBuilder<string>();
      // Drag is tried only when the best staged attempt failed, drift is allowed and at least one
      // driven point survived.
      if (!solved.Converged && sketch.AllowFixedDrift && carried.Length != 0)
      {
        var free = Solver.Drag(solved.Sketch,
          carried.Select(item => item.point).ToArray(),
          carried.Select(item => item.x).ToArray(),
          carried.Select(item => item.y).ToArray(), null, options, cancellationToken);
        if (free.Converged)
        {
          solved = free;
          // The tolerance scales with sketch size: a characteristic length of 100 gives 1e-4.
          var tolerance = 1e-6 * solved.Sketch.CharacteristicLength;
          foreach (var (point, x, y) in carried)
          {
            // Straight-line distance between the dragged position and the asked location; only
            // distances above tolerance produce a note.
            var moved = Math.Sqrt(Math.Pow(solved.Sketch[point.X] - x, 2)
                                + Math.Pow(solved.Sketch[point.Y] - y, 2));
            if (moved > tolerance) notes.Add(string.Format("Point '{0}' can't go where its input says, so it stopped {1:0.####} away.",
              SketchConventions.NameOf(sketch, point.Id) ?? "?", moved));
          }
        }
      }

      // Runs after every other path, so curves the solve or the drag shrank to nothing are
      // collapsed too.
      solved = CollapseVanished(solved, record, options, cancellationToken);
      return new SketchSolution(solved, problems.ToImmutable(), notes.ToImmutable(), record.Describe());
    }

    /// <summary>
    /// Moves the dimensions toward their asked values in the given number of steps,
    /// solving after each one.
    /// </summary>
    static SolveResult SolveInStages(
      Sketch sketch, List<(ID id, double current, double target)> sets, int stages,
      SolveOptions options, CancellationToken cancellationToken)
    {
      SolveResult result = null;
      for (var stage = 1; stage <= stages; stage++)
      {
        cancellationToken.ThrowIfCancellationRequested();
        // t is the fraction of the way through: stage 2 of 4 gives 0.5.
        var t = (double) stage / stages;
        foreach (var (id, current, target) in sets)
        {
          // The last stage uses the target itself, avoiding rounding from Pow. For example,
          // current 10 and target 40 over 4 stages give about 14.14, 20 and 28.28, then exactly
          // 40. Angles, and any pair with a non-positive end, go linearly: -1 to 3 gives 1 at
          // stage 2.
          var value = stage == stages ? target
            : SketchConventions.KindOf(sketch, id) != SketchInputKind.Angle
              && current > 0 && target > 0
              // Positive values other than angles are stepped as scales.
              ? current * Math.Pow(target / current, t)
              : current + (target - current) * t;
          // An id that no longer finds a dimension is skipped for this stage.
          if (sketch.FindConstraint(id) is IDimension dimension)
            sketch = sketch.Replace(dimension.WithValue(value));
        }
        result = Solver.Solve(sketch, options, cancellationToken);
        // Each stage solves from the previous stage's result, so the sketch moves in small steps.
        sketch = result.Sketch;
      }
      return result;
    }

    /// <summary>Collapses curves whose radius or length dimension is asked to be zero.</summary>
    static Sketch CollapseZeroSizes(Sketch sketch, IEnumerable<(ID id, double current, double target)> dimensions, CollapseRecord record)
    {
      var start = sketch;
      // AllowErrors is turned into a length so the zero test below uses sketch units.
      var allowed = sketch.AllowErrors.InUnits(sketch.CharacteristicLength);
      var targets = dimensions.ToDictionary(item => item.id, item => item.target);
      while (true)
      {
        // A dimension counts when its asked target, or else its current value, is within the
        // allowed size of zero. The loop ends only when no such radius or length dimension
        // remains.
        var dimension = sketch.Constraints.OfType<Dimension>().FirstOrDefault(candidate =>
          (candidate.Measure.Kind == MeasureKind.Radius || candidate.Measure.Kind == MeasureKind.Length)
          && Math.Abs(targets.TryGetValue(candidate.Id, out var value) ? value : candidate.Value) <= allowed);
        if (dimension is null) break;
        // Only dimensions present in the starting sketch are named as causes.
        if (start.FindConstraint(dimension.Id) is not null)
        {
          var name = SketchConventions.NameOf(start, dimension.Id);
          var text = name is null ? "a dimension" : "'" + name + "'";
          // Causes are kept without repeats; unnamed dimensions all share the single wording "a
          // dimension".
          if (!record.Causes.Contains(text)) record.Causes.Add(text);
        }
        // The measured curve is the dimension's first entity.
        sketch = Shrink(sketch, dimension.Measure.Entities[0], record);
      }
      return sketch;
    }

    /// <summary>Collapses curves the solve left with no size at all.</summary>
    static SolveResult CollapseVanished(SolveResult solved, CollapseRecord record, SolveOptions options, CancellationToken cancellationToken)
    {
      var sketch = solved.Sketch;
      var allowed = solved.Allowed;
      // A separate record is used so collapses count only if their re-solve is kept.
      var attempts = new CollapseRecord();
      while (true)
      {
        // Lines are tested on their end-to-end length and circles, arcs and bends on their radius,
        // each against the solver's allowed size.
        var curve = sketch.Entities.FirstOrDefault(entity => entity switch
        {
          Line line => Math.Sqrt(Math.Pow(sketch[line.End.X] - sketch[line.Start.X], 2)
                               + Math.Pow(sketch[line.End.Y] - sketch[line.Start.Y], 2)) <= allowed,
          Circle or Arc or Bend => Math.Abs(Measure.Radius(entity).Evaluate(sketch)) <= allowed,
          _ => false
        });
        if (curve is null) break;
        cancellationToken.ThrowIfCancellationRequested();
        sketch = Shrink(sketch, curve, attempts);
      }
      // Nothing was collapsed, so the solve is returned unchanged without another solve.
      if (ReferenceEquals(sketch, solved.Sketch)) return solved;

      var reattempt = Solver.Solve(sketch, options, cancellationToken);
      // The re-solve is dropped only when it both failed and left a larger residual than the
      // original.
      if (!reattempt.Converged && reattempt.Residual > solved.Residual) return solved;
      // Only the count is merged, so when no dimension caused a collapse, Describe uses its "no
      // size" wording.
      record.Curves += attempts.Curves;
      return reattempt;
    }

    /// <summary>
    /// Shrinks one curve down to a single point, counting it unless it is
    /// construction geometry.
    /// </summary>
    static Sketch Shrink(Sketch sketch, Entity curve, CollapseRecord record)
    {
      // Construction geometry is collapsed but left out of the count.
      if (!SketchConventions.IsConstruction(sketch, curve)) record.Curves++;
      if (curve is not Line line)
        return sketch.Collapse(curve, CornerOf(sketch, curve));

      // A collapsed line may hand back an entity, which is then marked as construction.
      sketch = sketch.Collapse(line, out var construction);
      return construction is null ? sketch : SketchConventions.WithConstruction(sketch, construction, true);
    }

    /// <summary>
    /// The point an arc or bend collapses to: a point lying on curves joined at both
    /// of its ends, else its start. A circle collapses to its centre.
    /// </summary>
    static Point CornerOf(Sketch sketch, Entity curve)
    {
      var (from, to) = curve switch
      {
        Arc arc => (arc.Start, arc.End),
        Bend bend => (bend.Start, bend.End),
        _ => (null, null)
      };
      // Anything that is neither an arc nor a bend is handled as a circle and goes to its centre.
      if (from is null) return ((Circle) curve).Centre;

      // Points that are part of the curve itself don't count.
      var before = NeighboursAt(sketch, curve, from);
      var after = NeighboursAt(sketch, curve, to);
      var own = new HashSet<ID>(curve.Fragments.Select(part => part.Id));
      // The first point tied by an On constraint both to a curve meeting the start and to a curve
      // meeting the end wins, for example a corner point on the two lines the arc joins. Otherwise
      // the start point is used.
      return sketch.Constraints.OfType<On>()
               .Select(on => on.Point)
               .Where(point => !own.Contains(point.Id))
               .FirstOrDefault(point => before.Any(neighbour => IsOn(sketch, point, neighbour))
                                     && after.Any(neighbour => IsOn(sketch, point, neighbour)))
             ?? from;
    }

    static Entity[] NeighboursAt(Sketch sketch, Entity curve, Point end)
    {
      // An end matches only when both its x and its y roots equal those of the given point.
      bool both(Point point) =>
        sketch.Root(point.X) == sketch.Root(end.X) && sketch.Root(point.Y) == sketch.Root(end.Y);

      // The curve itself is excluded, and only lines, arcs and bends count as neighbours.
      return sketch.Entities.Where(entity => entity.Id != curve.Id
        && entity switch
        {
          Line line => both(line.Start) || both(line.End),
          Arc arc => both(arc.Start) || both(arc.End),
          Bend bend => both(bend.Start) || both(bend.End),
          _ => false
        }).ToArray();
    }

    static bool IsOn(Sketch sketch, Point point, Entity curve) =>
      sketch.Constraints.OfType<On>().Any(on => on.Point.Id == point.Id && on.Curve.Id == curve.Id);

    /// <summary>
    /// Moves everything joined to a driven point along with it, fitted as a scaling
    /// and a move, and scales circles to match.
    /// </summary>
    /// <remarks>
    /// This gives the solver a start close to the answer.
    /// </remarks>
    static Sketch Carry(Sketch sketch, (Point point, double x, double y)[] driven)
    {
      if (driven.Length == 0) return sketch;

      // Union-find over the sketch's root keys: Root adds a missing key as its own parent and
      // compresses paths on the way up.
      var parent = new Dictionary<int, int>();
      int Root(int key)
      {
        if (!parent.TryGetValue(key, out var up)) return parent[key] = key;
        return up == key ? key : parent[key] = Root(up);
      }

      // Every point in the group is linked under the root of the first one.
      void Join(IEnumerable<Point> together)
      {
        var anchor = -1;
        foreach (var point in together)
        {
          var key = Root(sketch.Root(point.X));
          if (anchor < 0) anchor = key;
          else parent[key] = anchor;
        }
      }

      foreach (var entity in sketch.Entities) Join(PointsOf(new[] { entity }));
      // Points in one entity or one constraint end up in one group, so geometry linked through
      // constraints moves together.
      foreach (var constraint in sketch.Constraints) Join(PointsOf(constraint.Entities));

      var goals = driven.ToDictionary(item => sketch.Root(item.point.X),
        item => new Complex(item.x, item.y));

      // The fixed and driven points of each joined group, with where they are and
      // where they go.
      var joins = new Dictionary<int, List<(Complex from, Complex to)>>();
      foreach (var point in sketch.Entities.OfType<Point>())
      {
        var key = sketch.Root(point.X);
        // Only fixed or driven points serve as anchors for fitting a group's motion.
        if (!sketch.IsFixed(point.X) && !goals.ContainsKey(key)) continue;
        var from = new Complex(sketch[point.X], sketch[point.Y]);
        var to = goals.TryGetValue(key, out var goal) ? goal : from;
        var join = Root(key);
        if (!joins.TryGetValue(join, out var anchors))
          joins[join] = anchors = new List<(Complex, Complex)>();
        // Repeated anchors are skipped so shared variables don't weigh the fit twice.
        if (!anchors.Any(anchor => anchor.from == from && anchor.to == to))
          anchors.Add((from, to));
      }
      var motions = new Dictionary<int, (Complex scale, Complex offset)>();
      foreach (var pair in joins)
      {
        // A group whose anchors all stay put gets no motion and is left where it is.
        if (pair.Value.Any(anchor => anchor.from != anchor.to))
          motions[pair.Key] = Fit(pair.Value, sketch.CharacteristicLength);
      }

      var values = sketch.CopyValues();
      var carried = new HashSet<int>();
      foreach (var point in sketch.Entities.OfType<Point>())
      {
        var key = sketch.Root(point.X);
        // Each root is placed once, and points on the origin are never moved.
        if (!carried.Add(key) || sketch.IsOrigin(point.X)) continue;

        Complex target;
        // Driven points go to their goal, free points in a moving group follow the fitted motion,
        // and fixed points that aren't driven stay.
        if (goals.TryGetValue(key, out var moved)) target = moved;
        else if (!sketch.IsFixed(point.X) && motions.TryGetValue(Root(key), out var motion))
          target = motion.scale * new Complex(sketch[point.X], sketch[point.Y]) + motion.offset;
        else continue;

        values[key] = target.Real;
        values[sketch.Root(point.Y)] = target.Imaginary;
      }

      // A circle grows by the same factor as the points around it.
      foreach (var circle in sketch.Entities.OfType<Circle>())
      {
        if (!motions.TryGetValue(Root(sketch.Root(circle.Centre.X)), out var motion)) continue;
        // The radius scales by the motion's magnitude; the rotation in the complex scale doesn't
        // affect a radius.
        values[sketch.Root(circle.Radius)] = sketch[circle.Radius] * motion.scale.Magnitude;
      }

      return sketch.WithValues(values);
    }

    /// <summary>
    /// The scaling and move, in the complex plane, that best carries a group's anchors
    /// from where they are to where they go.
    /// </summary>
    static (Complex scale, Complex offset) Fit(List<(Complex from, Complex to)> anchors, double length)
    {
      var fromMean = Complex.Zero;
      var toMean = Complex.Zero;
      foreach (var (from, to) in anchors) { fromMean += from; toMean += to; }
      // An empty list would divide by zero here; Carry only fits groups with at least one anchor.
      fromMean /= anchors.Count;
      toMean /= anchors.Count;

      var scales = Complex.Zero;
      double weights = 0;
      foreach (var (from, to) in anchors)
      {
        var d = from - fromMean;
        // Least-squares similarity fit in complex numbers, where the scale both rotates and
        // stretches. Example: anchors 0→0 and 1→2 give means 0.5 and 1, a scale of 1/0.5 = 2 and
        // an offset of 0, so z maps to 2z.
        scales += (to - toMean) * Complex.Conjugate(d);
        weights += d.Real * d.Real + d.Imaginary * d.Imaginary;
      }
      // When the anchors hardly spread, as with a single anchor, the scale stays one and the fit
      // is a pure move.
      var scale = weights > 1e-12 * length * length ? scales / weights : Complex.One;

      return (scale, toMean - scale * fromMean);
    }

    static IEnumerable<Point> PointsOf(IEnumerable<Entity> entities)
    {
      foreach (var entity in entities)
      {
        // Compound entities are walked through their fragments down to points.
        if (entity is Point point) yield return point;
        else foreach (var part in PointsOf(entity.Fragments))
          yield return part;
      }
    }

    static bool Has(Expressions.Resolver inputs, string name)
    {
      // A missing name is detected by the exception the lookup throws.
      try { _ = inputs[name]; return true; }
      catch (Expressions.UnknownVariableException) { return false; }
    }

    static bool TryNumber(string text, Expressions.Resolver inputs, out double value, out string problem)
    {
      value = double.NaN;
      if (!TryEvaluate(text, inputs, out var result, out problem)) return false;

      // Every numeric result the switch names is widened to double; any other type is reported as
      // not a number.
      switch (result)
      {
        case double number: value = number; break;
        case float number: value = number; break;
        case int number: value = number; break;
        case long number: value = number; break;
        case decimal number: value = (double) number; break;
        case System.Numerics.BigInteger number: value = (double) number; break;
        default:
          problem = "'" + text + "' does not produce a number.";
          return false;
      }

      // NaN and infinity are refused so no non-finite value reaches a dimension.
      if (double.IsNaN(value) || double.IsInfinity(value))
      {
        problem = "'" + text + "' does not produce a finite number.";
        return false;
      }
      return true;
    }

    static bool TryPoint(string text, Expressions.Resolver inputs, out Rhino.Geometry.Point2d location, out string problem)
    {
      location = Rhino.Geometry.Point2d.Unset;
      if (!TryEvaluate(text, inputs, out var result, out problem)) return false;

      switch (result)
      {
        case Rhino.Geometry.Point2d point:
          location = point;
          return true;
        // A 3D point is accepted by dropping its Z.
        case Rhino.Geometry.Point3d point:
          location = new Rhino.Geometry.Point2d(point.X, point.Y);
          return true;
        default:
          problem = "'" + text + "' does not produce a point.";
          return false;
      }
    }

    static bool TryEvaluate(string text, Expressions.Resolver inputs, out object result, out string problem)
    {
      result = null;
      var expression = Expressions.Expression.TryCreate(text, out problem);
      if (expression is null)
      {
        // A message from TryCreate is kept; the generic wording is used only when it gave none.
        problem ??= "'" + text + "' is not a valid expression.";
        return false;
      }
      result = expression.EvaluateSafe(inputs);
      // A string result is read as a failure reason from EvaluateSafe, so an expression that
      // yields a string is reported as a problem.
      if (result is string reason)
      {
        problem = reason;
        return false;
      }
      problem = null;
      return true;
    }

    /// <summary>Counts the curves collapsed to points, and the dimensions that caused it.</summary>
    sealed class CollapseRecord
    {
      /// <summary>
      /// Entries are already quoted names, or "a dimension", ready for joining.
      /// </summary>
      public readonly List<string> Causes = new List<string>();
      public int Curves;

      /// <summary>Wording the caller can put in the document's notes, or null.</summary>
      public string Describe()
      {
        // No collapsed curves means no note, even if causes were recorded.
        if (Curves == 0) return null;
        var curves = Curves == 1 ? "1 curve was" : string.Format("{0} curves were", Curves);
        if (Causes.Count == 0) return curves + " shrunk to points, because the sketch leaves them no size.";
        // Example: 2 curves with causes 'a', 'b' and 'c' give "2 curves were shrunk to points
        // because 'a', 'b' and 'c' are zero."
        var cause = Causes.Count == 1 ? Causes[0]
          : string.Join(", ", Causes.Take(Causes.Count - 1)) + " and " + Causes[Causes.Count - 1];
        return curves + " shrunk to points because " + cause + " " + (Causes.Count == 1 ? "is" : "are") + " zero.";
      }
    }
  }
}
