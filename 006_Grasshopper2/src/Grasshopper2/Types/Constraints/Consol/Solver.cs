using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grasshopper2.Types.Constraints.Consol.Constraints;

namespace Grasshopper2.Types.Constraints.Consol
{
  /// <summary>How hard and how long the solver tries.</summary>
  internal sealed class SolveOptions
  {
    /// <summary>
    /// Tolerance is relative to the sketch size, while MaxArcAngle is in degrees; the other
    /// defaults are plain numbers.
    /// </summary>
    public SolveOptions(double tolerance = 1e-10, int maxIterations = 100, double maxStep = 0.5, double dragWeight = 1e-1, double anchorWeight = 1e-2, double maxArcAngle = 340, bool dragWithinError = false)
    {
      Tolerance = tolerance;
      MaxIterations = maxIterations;
      MaxStep = maxStep;
      DragWeight = dragWeight;
      AnchorWeight = anchorWeight;
      MaxArcAngle = maxArcAngle;
      DragWithinError = dragWithinError;
    }

    public static SolveOptions Default { get; } = new SolveOptions();

    /// <summary>How closely the residuals are converged, relative to the sketch size.</summary>
    public double Tolerance { get; }

    /// <summary>The most iterations a solve may take.</summary>
    public int MaxIterations { get; }

    /// <summary>The largest step a solve may take.</summary>
    public double MaxStep { get; }

    /// <summary>How strongly a dragged point is pulled towards its target.</summary>
    public double DragWeight { get; }

    /// <summary>How strongly the rest of the sketch is held where it was, while it is being dragged.</summary>
    public double AnchorWeight { get; }

    /// <summary>The largest angle, in degrees, a bend arc may sweep.</summary>
    public double MaxArcAngle { get; }

    /// <summary>
    /// Whether a drag may leave the solved geometry off by as much as the sketch's own error allowance, rather
    /// than only by as much as it was off before.
    /// </summary>
    public bool DragWithinError { get; }

    /// <summary>The tangent of a quarter of the largest sweep: the largest bulge a bend is allowed.</summary>
    public double MaxBulge => Math.Tan(MaxArcAngle * Math.PI / 720d);

    /// <summary>How far the solved sketch may be off its constraints and still be accepted.</summary>
    internal double AllowedError(Sketch sketch)
    {
      var scale = sketch.CharacteristicLength;
      // The larger of the two wins, so a zero allowance still leaves the solve its relative
      // tolerance: with scale 100, Tolerance 1e-10 and None, 1e-8 units.
      return Math.Max(Tolerance * scale, sketch.AllowErrors.InUnits(scale));
    }
  }

  /// <summary>The outcome of a solve.</summary>
  internal sealed class SolveResult
  {
    internal SolveResult(Sketch sketch, bool converged, bool exact, bool accepted, int iterations, double residual, double allowed)
    {
      Sketch = sketch;
      Converged = converged;
      Exact = exact;
      Accepted = accepted;
      Iterations = iterations;
      Residual = residual;
      Allowed = allowed;
    }

    public Sketch Sketch { get; }

    /// <summary>Whether everything is consistent and the result can stand.</summary>
    public bool Converged { get; }

    /// <summary>Whether the equations were driven all the way down, rather than merely into the sketch's error allowance.</summary>
    public bool Exact { get; }

    /// <summary>Whether the caller should take the result, for the residuals the caller tolerates.</summary>
    internal bool Accepted { get; }

    public int Iterations { get; }

    /// <summary>The largest consistency error left.</summary>
    public double Residual { get; }

    /// <summary><see cref="Residual"/> is judged against this much.</summary>
    public double Allowed { get; }
  }

  /// <summary>Solves sketches and drags points, bends, circles, arcs and guides through them.</summary>
  internal static class Solver
  {
    private static readonly Constraint[] None = Array.Empty<Constraint>();

    /// <summary>Moves a sketch to where its constraints are met, leaving whatever is left free where it was.</summary>
    public static SolveResult Solve(Sketch sketch, SolveOptions options = null, CancellationToken cancellationToken = default)
    {
      options ??= SolveOptions.Default;
      var values = sketch.CopyValues();
      var allowed = options.AllowedError(sketch);
      // A plain solve has no soft terms and nothing pinned.
      var problem = new Problem(sketch, values, options, sketch.Constraints, None, new HashSet<int>(), false, cancellationToken);
      var (converged, iterations, residual) = problem.Run(false, allowed);

      // The solved values go into a new sketch; the sketch passed in keeps its own.
      return Outcome(sketch, options, sketch.WithValues(values), converged, iterations, residual);
    }

    /// <summary>
    /// Moves a sketch through targets for some of its points, then lets the rest of it come along.
    /// </summary>
    public static SolveResult Drag(Sketch sketch, IReadOnlyList<Point> points, IReadOnlyList<double> x, IReadOnlyList<double> y, Sketch origin = null, SolveOptions options = null, CancellationToken cancellationToken = default)
    {
      options ??= SolveOptions.Default;
      var result = Place(sketch, points, x, y, origin, options, cancellationToken);

      // Where the move did not converge, a sketch that lets its fixed points drift gets another try with the fixes on
      // the dragged points lifted.
      if (result.Converged
        || !sketch.AllowFixedDrift
        || !points.Any(point => sketch.IsFixed(point.X) && !sketch.IsOrigin(point.X)))
        return result;

      // Drift returns null when it is not accepted, so the first result then stands.
      var drift = Drift(sketch, points, x, y, origin, options, cancellationToken);

      return drift != null && drift.Converged ? drift : result;
    }

    /// <summary>Puts the dragged points where they are aimed, and takes whatever is aimed for no points along with them.</summary>
    private static SolveResult Place(Sketch sketch, IReadOnlyList<Point> points, IReadOnlyList<double> x, IReadOnlyList<double> y, Sketch origin, SolveOptions options, CancellationToken cancellationToken)
    {
      var (slack, meetable) = DragAllowance(sketch, options, cancellationToken);
      var values = sketch.CopyValues();
      var free = new List<int>();

      for (var i = 0; i < points.Count; i++)
      {
        // An origin cannot be moved.
        if (sketch.IsOrigin(points[i].X))
          continue;

        if (sketch.IsFixed(points[i].X))
        {
          // A fixed point is set to its target outright.
          values[sketch.Root(points[i].X)] = x[i];
          values[sketch.Root(points[i].Y)] = y[i];
          continue;
        }

        free.Add(i);
      }

      // Fixed points already sit at their targets in values; fixedDrag adds the free ones, and
      // values stays as the fallback start for the soft drag.
      var fixedDrag = (double[])values.Clone();
      var leavingFix = new HashSet<int>();

      foreach (var i in free)
      {
        fixedDrag[sketch.Root(points[i].X)] = x[i];
        fixedDrag[sketch.Root(points[i].Y)] = y[i];
        // The aimed slots are held at their targets, so the solve has to move the rest of the
        // sketch around them.
        leavingFix.Add(sketch.Root(points[i].X));
        leavingFix.Add(sketch.Root(points[i].Y));
      }

      // First the whole move, with the dragged coordinates held where they are aimed.
      var (converged, iterations, residual) = new Problem(
        sketch, fixedDrag, options, sketch.Constraints, None, leavingFix, false, cancellationToken).Run(false, slack);

      if (converged)
        return Outcome(sketch, options, sketch.WithValues(fixedDrag), true, iterations, residual);

      // Otherwise the aims turn soft, and each point moves only as far towards its target as the sketch lets it.
      var targets = free.Select(i => (Constraint)new Target(points[i], x[i], y[i])).ToArray();

      return SoftDrag(sketch, options, targets, new HashSet<int>(), origin, cancellationToken, slack, meetable, values);
    }

    /// <summary>
    /// Drags fixed points by lifting the fixes on them, pulling every dragged point towards its target as far as
    /// the constraints allow; nothing when that is not accepted.
    /// </summary>
    private static SolveResult Drift(Sketch sketch, IReadOnlyList<Point> points, IReadOnlyList<double> x, IReadOnlyList<double> y, Sketch origin, SolveOptions options, CancellationToken cancellationToken)
    {
      // Every dragged point except an origin, which cannot be moved.
      var aimed = Enumerable.Range(0, points.Count)
        .Where(i => !sketch.IsOrigin(points[i].X))
        .ToArray();

      // Roots of the fixed dragged points, whose Fix constraints are lifted below.
      var pinned = new HashSet<int>(aimed.Where(i => sketch.IsFixed(points[i].X)).Select(i => sketch.Root(points[i].X)));

      // The fixes pinning the dragged points are taken out, so the sketch can follow them.
      var anchored = sketch;

      foreach (var fix in sketch.Constraints.OfType<Fix>())
      {
        if (pinned.Contains(sketch.Root(fix.Point.X)))
          anchored = anchored.Remove(fix);
      }

      var (_, meetable) = DragAllowance(anchored, options, cancellationToken);
      // The full allowed error is the bar here rather than the drag slack, since the fixes have
      // been removed.
      var accept = options.AllowedError(anchored);

      var targets = aimed.Select(i => (Constraint)new Target(points[i], x[i], y[i])).ToArray();
      var result = SoftDrag(anchored, options, targets, new HashSet<int>(), origin, cancellationToken, accept, meetable);

      // The drift is only taken where it is accepted.
      if (!result.Accepted)
        return null;

      // The values are put back into the original sketch, so its fixes stay; they now sit wherever
      // the drift left the points.
      return Outcome(sketch, options, sketch.WithValues(result.Sketch.CopyValues()), true, result.Iterations, result.Residual);
    }

    /// <summary>
    /// Drags the middle of a bend towards a target, keeping its two end points where they are where possible.
    /// </summary>
    public static SolveResult DragMiddle(Sketch sketch, Bend bend, double x, double y, Sketch origin = null, SolveOptions options = null, CancellationToken cancellationToken = default)
    {
      var target = new MiddleTarget(bend, x, y);
      // Both end points' slots, mapped to roots, so shared slots are pinned once.
      var pinned = new HashSet<int>(new[] { bend.Start, bend.End }.SelectMany(point => point.Slots).Select(sketch.Root));

      return PinnedIfPossible(sketch, options ?? SolveOptions.Default, new Constraint[] { target }, pinned, origin, cancellationToken);
    }

    /// <summary>Moves a circle, an arc or a guide through a target, keeping its centre where it is where possible.</summary>
    public static SolveResult DragRim(Sketch sketch, Entity curve, double x, double y, Sketch origin = null, SolveOptions options = null, CancellationToken cancellationToken = default)
    {
      // A guide has no centre, so nothing is pinned for it.
      var centre = curve is Circle circle ? circle.Centre : curve is Arc arc ? arc.Centre : curve is Guide ? (Point)null : throw new ArgumentException("Only circles, arcs and guides can be dragged through a point.", nameof(curve));
      var target = new RimTarget(curve, x, y);
      var pinned = new HashSet<int>(centre == null ? Enumerable.Empty<int>() : centre.Slots.Select(sketch.Root));

      return PinnedIfPossible(sketch, options ?? SolveOptions.Default, new Constraint[] { target }, pinned, origin, cancellationToken);
    }

    /// <summary>The distance, in model units, by which a constraint is not satisfied.</summary>
    public static double Residual(Sketch sketch, Constraint constraint)
    {
      // A constraint with no residuals, such as Coincident, counts as satisfied.
      if (constraint.Count == 0)
        return 0d;

      return constraint.Evaluate(new Reader(sketch)).Max(residual => Math.Abs(residual.Value));
    }

    /// <summary>
    /// Says what a solve is worth: whether it reached the equations at all, and whether it had to accept
    /// them being off by as much as the sketch is allowed to be.
    /// </summary>
    /// <param name="sketch">The sketch that was solved.</param>
    /// <param name="options">What the solve was asked for.</param>
    /// <param name="result">The sketch the solve ended at.</param>
    /// <param name="accepted">Whether the solve reached a state the caller is to take.</param>
    /// <param name="iterations">How long the solve ran for.</param>
    /// <param name="residual">How far from satisfied the equations are left.</param>
    private static SolveResult Outcome(Sketch sketch, SolveOptions options, Sketch result, bool accepted, int iterations, double residual)
    {
      // This holds the characteristic length; Exact compares the residual to Tolerance times it.
      var exact = sketch.CharacteristicLength;
      var allowed = options.AllowedError(sketch);

      // Converged needs both acceptance and a residual within the allowance; Exact needs the
      // residual within the bare tolerance alone.
      return new SolveResult(result, accepted && residual <= allowed, residual <= options.Tolerance * exact, accepted, iterations, residual, allowed);
    }

    /// <summary>
    /// The residual a drag may leave, together with the largest residual of the hard constraints as the sketch
    /// stands now.
    /// </summary>
    private static (double Drag, double Meetable) DragAllowance(Sketch sketch, SolveOptions options, CancellationToken cancellationToken)
    {
      var scale = sketch.CharacteristicLength;
      var residual = new Problem(sketch, sketch.CopyValues(), options, sketch.Constraints, None,
        new HashSet<int>(), false, cancellationToken).LargestHardResidual();

      // No worse than the sketch already is, give or take the tolerance.
      var slack = residual * (1 + 1e-6) + options.Tolerance * scale;

      if (options.DragWithinError)
        slack = Math.Max(slack, options.AllowedError(sketch));

      return (slack, residual);
    }

    /// <summary>
    /// A drag with the pinned slots held still; where that misses the targets, the drag is tried again with them
    /// only anchored, and that is taken when it does meaningfully better.
    /// </summary>
    private static SolveResult PinnedIfPossible(Sketch sketch, SolveOptions options, Constraint[] targets, HashSet<int> pinned, Sketch origin, CancellationToken cancellationToken)
    {
      var scale = sketch.CharacteristicLength;
      var (slack, meetable) = DragAllowance(sketch, options, cancellationToken);
      var result = SoftDrag(sketch, options, targets, pinned, origin, cancellationToken, slack, meetable);
      var miss = Miss(result, targets);

      // A miss of up to a millionth of the sketch size counts as the target met.
      if (result.Accepted && miss <= 1e-6 * scale)
        return result;

      // The second try lets the pinned slots move, anchoring them softly instead.
      var free = SoftDrag(sketch, options, targets, new HashSet<int>(), origin, cancellationToken, slack, meetable, steady: pinned);

      if (!free.Accepted)
        return result;

      // Unless it does meaningfully better, the solve against the dragged points pinned still stands.
      return !result.Accepted || Miss(free, targets) < miss - 1e-6 * scale ? free : result;
    }

    /// <summary>How far, in model units, a result is left away from where a soft drag was aiming.</summary>
    private static double Miss(SolveResult result, Constraint[] targets) =>
      targets.Max(target => Residual(result.Sketch, target));

    /// <summary>
    /// Pulls the targets' points towards them while the rest of the sketch is anchored, then solves the sketch again.
    /// </summary>
    /// <param name="steady">
    /// Dragged slots that are anchored all the same; nothing means none of the dragged slots is anchored.
    /// </param>
    private static SolveResult SoftDrag(Sketch sketch, SolveOptions options, Constraint[] targets, HashSet<int> pinned, Sketch origin, CancellationToken cancellationToken, double accept, double rest, double[] start = null, HashSet<int> steady = null)
    {
      // The start values are cloned, so the caller's array is left alone.
      var working = start == null ? sketch.CopyValues() : (double[])start.Clone();

      // The anchors hold to the configuration the drag started from, as long as it still has this sketch's roots.
      var at = origin == null || origin.Roots.Length != sketch.Roots.Length ? working : origin.CopyValues();
      var dragged = new HashSet<int>(targets.SelectMany(target => target.Slots).Select(sketch.Root));
      // One bend per bulge root: where several bends share a bulge, the first one is passed to its
      // anchor.
      var bulges = sketch.Entities.OfType<Bend>()
        .GroupBy(bend => sketch.Root(bend.Bulge))
        .ToDictionary(group => group.Key, group => group.First());

      // Slots that are pinned or fixed get no anchor, since they are held outright; dragged slots
      // are anchored only when they are steady.
      var anchors = sketch.LiveRoots()
        .Where(root => (!dragged.Contains(root) || steady != null && steady.Contains(root))
          && !pinned.Contains(root) && !sketch.IsFixed(root))
        .Select(root => (Constraint)new Anchor(root, at[root], bulges.TryGetValue(root, out var bend) ? bend : null));

      // Its convergence is ignored: this pass only moves the working values nearer the targets.
      new Problem(sketch, working, options, sketch.Constraints, targets.Concat(anchors), pinned, false, cancellationToken).Run(true, accept);

      // Where the targets can be met outright from there, they are.
      var exact = (double[])working.Clone();
      // The targets are tried as hard constraints on a copy, so working stays intact if that
      // fails.
      var (reached, reachedIterations, _) = new Problem(
        sketch, exact, options, sketch.Constraints.Concat(targets), None, pinned, false, cancellationToken).Run(false, accept);

      if (reached)
      {
        // The residual is measured without the targets, so meeting them does not hide the state of
        // the sketch's own constraints.
        var hard = new Problem(sketch, exact, options, sketch.Constraints, None, pinned, false, cancellationToken).LargestHardResidual();
        return Outcome(sketch, options, sketch.WithValues(exact), true, reachedIterations, hard);
      }

      var (converged, iterations, residual) = new Problem(
        sketch, working, options, sketch.Constraints, None, pinned, false, cancellationToken).Run(false, accept);

      if (!converged)
        return Outcome(sketch, options, sketch, false, iterations, rest);

      return Outcome(sketch, options, sketch.WithValues(working), true, iterations, residual);
    }
  }
}
