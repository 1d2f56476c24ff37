using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Eto.Drawing;
using Point = Grasshopper2.Types.Constraints.Consol.Point;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// The whole figure, solved before display. The page animation switches
/// between these, so it needs nothing built for it: each frame is a finished
/// sketch, and everything about it - where the stroke is, the badge, the
/// dimension - comes out of the ordinary viewer. "Animating" a measurement
/// is changing one and solving the figure again.
/// </summary>
internal sealed class SketchFigureFrames
{
  /// <summary>Between frames of a page animation, and each side of a hold.</summary>
  public const int FrameDelay = 40;

  /// <summary>
  /// Indexed by frame, in step with Sketches; null on frames that show no subject, such as the
  /// return after a bounce.
  /// </summary>
  readonly ID?[] _subjects;
  readonly Analysis[] _analyses;
  readonly HashSet<ID>[] _conflicts;
  readonly HashSet<int>[] _conflictRoots;

  /// <summary>
  /// Each sketch is analysed once here, so building views later needs no session per frame.
  /// </summary>
  SketchFigureFrames(Sketch[] sketches, ID?[] subjects, (int Frame, int Milliseconds)[] timeline, string[] problems)
  {
    Sketches = sketches;
    Timeline = timeline;
    Problems = problems;

    _subjects = subjects;
    _analyses = new Analysis[sketches.Length];
    _conflicts = new HashSet<ID>[sketches.Length];
    _conflictRoots = new HashSet<int>[sketches.Length];

    for (int i = 0; i < sketches.Length; i++)
    {
      var session = new SketchSession(sketches[i]);
      _analyses[i] = session.CurrentAnalysis;
      _conflicts[i] = session.Conflicts;
      _conflictRoots[i] = session.ConflictRoots;
    }
  }

  /// <summary>The figure over the time it takes, one sketch per frame.</summary>
  public Sketch[] Sketches { get; }

  /// <summary>
  /// Which frame is showing, and for how long - the widget's program. Every
  /// frame of a movement is shown for <see cref="FrameDelay"/>; the rests
  /// after movements are what the author asked for, and never shorter than
  /// <see cref="FrameDelay"/>.
  /// </summary>
  public (int Frame, int Milliseconds)[] Timeline { get; }

  /// <summary>
  /// Every gesture that named something the sketch does not have, or could
  /// not be followed. The script does not fail over any of them, so this is
  /// how its author finds out.
  /// </summary>
  public string[] Problems { get; }

  /// <summary>
  /// The frames of a page animation. Each frame is solved from the one
  /// before it, so every frame is an ordinary update. Whether a frame
  /// reached its goal does not matter here - the viewer is what reports
  /// that, and on the next frame the goal is elsewhere anyway.
  /// </summary>
  public static SketchFigureFrames Solve(Sketch sketch, SketchFigureScript script, CancellationToken token = default)
  {
    // A null sketch becomes the empty sketch, so with no motions the result is that one frame and
    // an empty script still yields a figure.
    sketch = sketch ?? Sketch.Empty;

    var options = SolveOptions.Default;

    var sketches = new List<Sketch> { sketch };
    var subjects = new List<ID?> { null };
    // Frame 0 is held before anything moves; Hold raises a zero or negative wait to FrameDelay.
    var timeline = new List<(int Frame, int Milliseconds)> { (0, Hold(script.HoldBefore)) };
    var problems = new List<string>();
    // First value each dimension had in the original sketch, recorded only the first time a motion
    // names it, so the bounce returns it to where the script began rather than to an intermediate
    // value.
    var before = new Dictionary<ID, double>();
    double duration = 0;

    foreach (var motion in script.Motions)
    {
      var start = sketches[sketches.Count - 1];
      Sketch[] frames;
      ID subject;

      if (motion.Kind == SketchFigureMotionKind.Point)
      {
        // A gesture that names nothing is recorded and skipped, and the next motion starts from
        // the same last frame.
        var point = FindPoint(start, motion, out var problem);
        if (point is null) { problems.Add($"Line {motion.Line}: {problem}"); continue; }
        subject = point.Id;
        frames = Drag(start, point, motion, options, token);
      }
      else
      {
        var dimensions = FindDimensions(start, motion.Name, out var problem);
        if (dimensions.Length == 0) { problems.Add($"Line {motion.Line}: {problem}"); continue; }
        // Several dimensions may share one name; all of them move together, and the first stands
        // as the frame's subject.
        subject = dimensions[0].Id;
        foreach (var dimension in dimensions)
          if (!before.ContainsKey(dimension.Id))
            before[dimension.Id] = ((Dimension)sketch.FindConstraint(dimension.Id)).Value;
        frames = Change(start, dimensions, motion, options, token);
      }

      // The bounce, unless given its own duration, lasts as long as the longest single movement.
      duration = Math.Max(duration, motion.Duration);

      foreach (var value in frames)
      {
        sketches.Add(value);
        subjects.Add(subject);
        timeline.Add((sketches.Count - 1, FrameDelay));
      }

      // The rest after a movement is held on its last frame.
      timeline[timeline.Count - 1] = (sketches.Count - 1, Hold(motion.HoldAfter));
    }

    // The first frame shows the same subject as the movement that follows it.
    if (subjects.Count > 1) subjects[0] = subjects[1];

    // Nothing moved, so a single frame with a zero wait is returned and no bounce is built.
    if (sketches.Count == 1)
      return new SketchFigureFrames(sketches.ToArray(), subjects.ToArray(), [(0, 0)], problems.ToArray());

    if (script.Bounce)
    {
      var frames = SketchFigureMotion.FramesFor(script.BounceDuration ?? duration);
      var back = Return(sketches[sketches.Count - 1], sketch, before, frames, script.BounceEase, options, token);

      // The last return frame is dropped because it equals frame 0, which the loop shows next;
      // keeping it would show the start twice.
      foreach (var value in back.Take(back.Length - 1))
      {
        sketches.Add(value);
        subjects.Add(null);
        timeline.Add((sketches.Count - 1, FrameDelay));
      }
    }

    return new SketchFigureFrames(sketches.ToArray(), subjects.ToArray(), timeline.ToArray(), problems.ToArray());
  }

  /// <summary>
  /// Clamped to FrameDelay..65535 ms; 2.5 s gives 2500, 0.01 s gives 40, and a very long hold stops
  /// at 65535.
  /// </summary>
  static int Hold(double seconds) =>
    (int) Math.Min(65535, Math.Max(FrameDelay, Math.Round(seconds * 1000)));

  static Sketch[] Drag(Sketch sketch, Point point, SketchFigureMotion motion, SolveOptions options, CancellationToken token)
  {
    int count = motion.FrameCount;
    var frames = new Sketch[count];
    var next = sketch;
    // Interpolation runs from where the point sat at the start of the motion, not from the
    // previous frame, so solver drift does not accumulate in the target.
    double sx = sketch[point.X], sy = sketch[point.Y];
    var (tx, ty) = motion.Target;

    for (int i = 1; i <= count; i++)
    {
      token.ThrowIfCancellationRequested();
      double t = motion.Progress(i / (double)count);
      double x = sx + (tx - sx) * t, y = sy + (ty - sy) * t;

      // The starting sketch is passed alongside the chained one, so each step is also related back
      // to where the motion began.
      next = frames[i - 1] = Solver.Drag(next, [point], [x], [y], sketch, options, token).Sketch;
    }

    return frames;
  }

  static Sketch[] Change(Sketch sketch, Dimension[] dimensions, SketchFigureMotion motion, SolveOptions options, CancellationToken token)
  {
    int count = motion.FrameCount;
    var frames = new Sketch[count];
    var next = sketch;

    for (int i = 1; i <= count; i++)
    {
      token.ThrowIfCancellationRequested();
      double t = motion.Progress(i / (double)count);

      // Redimensioned from the current state, so later frames work with
      // whatever earlier ones left - the same chaining as the motions.
      var stepped = next;
      foreach (var dimension in dimensions)
      {
        var current = (Dimension) stepped.FindConstraint(dimension.Id);
        // Each value is blended from the dimension's value at the motion's start toward
        // motion.Value; with 2 to 5 at t = 0.5 it becomes 3.5.
        stepped = stepped.Replace(current.WithValue(dimension.Value + (motion.Value - dimension.Value) * t));
      }

      next = frames[i - 1] = Solver.Solve(stepped, options, token).Sketch;
    }

    return frames;
  }

  /// <summary>
  /// Back from <paramref name="end"/> to <paramref name="start"/>: the values
  /// blend over, and every dimension the script changed returns to its value
  /// in <paramref name="values"/>.
  /// </summary>
  static Sketch[] Return(Sketch end, Sketch start, Dictionary<ID, double> values, int count, bool ease, SolveOptions options, CancellationToken token)
  {
    var from = end.CopyValues();
    var to = start.CopyValues();
    // The values each dimension holds on the last frame, which the blend starts from; the stored
    // values in "values" are where it ends.
    var original = values.Keys.ToDictionary(id => id, id => ((Dimension) end.FindConstraint(id)).Value);
    var frames = new Sketch[count];

    for (int i = 1; i <= count; i++)
    {
      token.ThrowIfCancellationRequested();
      double t = SketchFigureMotion.Progress(i / (double)count, ease);

      // The last frame starts from the first frame's values exactly, so the
      // loop joins.
      var positions = i == count ? to : new double[from.Length];
      if (i < count)
        for (int j = 0; j < positions.Length; j++)
          positions[j] = from[j] + (to[j] - from[j]) * t;

      var stepped = end.WithValues(positions);
      foreach (var pair in values)
      {
        var dimension = (Dimension) stepped.FindConstraint(pair.Key);
        stepped = stepped.Replace(dimension.WithValue(original[pair.Key] + (pair.Value - original[pair.Key]) * t));
      }

      frames[i - 1] = Solver.Solve(stepped, options, token).Sketch;
    }

    return frames;
  }

  internal static Point FindPoint(Sketch sketch, SketchFigureMotion motion, out string problem)
  {
    var points = sketch.Entities.OfType<Point>().Where(point => point.Id != sketch.Origin.Id).ToArray();
    problem = null;

    if (motion.Name is not null)
    {
      var found = points.FirstOrDefault(point =>
        string.Equals(SketchConventions.NameOf(sketch, point.Id), motion.Name, StringComparison.OrdinalIgnoreCase));

      // The error points out that the name belongs to a dimension when it does, because that
      // mistake needs a different script line.
      if (found is null) problem = Dimensions(sketch, motion.Name).Length > 0
        ? $"'{motion.Name}' is a dimension, so it moves to one number, such as 'to 3'."
        : $"No point is called '{motion.Name}'.";

      return found;
    }

    var (x, y) = motion.At.Value;
    // With no name, the point nearest to At (by squared distance) is chosen; the origin is never a
    // candidate.
    var nearest = points.OrderBy(point => Math.Pow(sketch[point.X] - x, 2) + Math.Pow(sketch[point.Y] - y, 2)).FirstOrDefault();
    if (nearest is null) problem = "This sketch has no points to move.";
    return nearest;
  }

  internal static Dimension[] FindDimensions(Sketch sketch, string name, out string problem)
  {
    var dimensions = Dimensions(sketch, name);
    problem = null;

    if (dimensions.Length == 0)
    {
      bool names = sketch.Entities.OfType<Point>().Any(candidate =>
        string.Equals(SketchConventions.NameOf(sketch, candidate.Id), name, StringComparison.OrdinalIgnoreCase));

      problem = names
        ? $"'{name}' is a point, so it moves to a location, such as 'to (4, 2.5)'."
        : $"No dimension is called '{name}'. Name it in the editor first; a named dimension also becomes an input of the component.";
    }

    return dimensions;
  }

  static Dimension[] Dimensions(Sketch sketch, string name) =>
    sketch.Constraints.OfType<Dimension>().Where(candidate =>
      string.Equals(SketchConventions.NameOf(sketch, candidate.Id), name, StringComparison.OrdinalIgnoreCase)).ToArray();

  /// <summary>
  /// One <see cref="SketchView"/> per frame, all sharing one mapping.
  /// </summary>
  public SketchView[] Views(Size size, float padding, Font font, Color background, Color ink)
  {
    // Measures marker text in the widget's font.
    float measure(string text) => font.MeasureString(text).Width;

    int last = Sketches.Length - 1;

    // Laying out every frame on every pass of the fit would be slow; 24
    // frames spread over the whole animation are enough to find the union
    // of what is painted.
    var sampled = Enumerable.Range(0, 24)
      .Select(i => (int) Math.Round(i * last / 23.0))
      .Distinct()
      .ToArray();

    // The union of every frame's entity bounds, used only as the starting guess for the fit; the
    // sampled painted content refines it.
    var bounds = new[] { Sketches.Select(SketchShapes.Bounds).Aggregate((a, b)
      => (Math.Min(a.MinX, b.MinX), Math.Min(a.MinY, b.MinY), Math.Max(a.MaxX, b.MaxX), Math.Max(a.MaxY, b.MaxY))) };

    // One mapping fitted to the painted union of the sampled frames, so the
    // figure holds still while it moves.
    var fitted = SketchFigures.Fit(size, padding, bounds[0], mapping =>
    {
      var content = RectangleF.Empty;

      foreach (int index in sampled)
      {
        var painted = SketchPainter.ContentBounds(View(index, mapping));
        if (!painted.IsEmpty)
          content = content.IsEmpty ? painted : RectangleF.Union(content, painted);
      }

      return content;
    });

    return Enumerable.Range(0, Sketches.Length).Select(frame => View(frame, fitted)).ToArray();

    SketchView View(int frame, SketchMapping mapping)
    {
      var sketch = Sketches[frame];
      var view = new SketchView(sketch, _analyses[frame], mapping, font, background, ink)
      { Conflicts = _conflicts[frame], ConflictRoots = _conflictRoots[frame] };

      // The subject of the frame is shown as hovered.
      if (_subjects[frame] is ID subject)
      {
        // A point subject is hovered directly; otherwise the subject is a dimension and its marker
        // is found by laying out only that constraint.
        if (sketch.Find(subject) as Point is { } point)
          view.Hover = new SketchHit(SketchHitKind.Point, point);
        else if (SketchMarkers.Layout(sketch, mapping.Push, measure, out _, constraint => constraint.Id == subject)
          .FirstOrDefault() is { } marker)
          view.HoverMarker = marker.Key;
      }

      return view;
    }
  }
}
