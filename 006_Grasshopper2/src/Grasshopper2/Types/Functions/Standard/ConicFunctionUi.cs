/*
 * Provides the graph editor for a ConicFunction through four fixed grips: the left and right span
 * ends, an interior shape point and a fillet grip. The interior position is kept as fractions _u
 * and _v of the box spanned by the two ends, and the fillet as _radius above the box centre. These
 * three fields, not the dependent grip locations, are what Store writes and the reader constructor
 * loads. Every grip move passes through ArgumentsChangedHandler, which enforces the span, snaps
 * and clamps the fields and repositions the dependent grips. CreateFromArguments then builds the
 * function from the end grips plus the fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-c0a1-4c02-9e71-8b1d3f5a6e21")]
sealed class ConicFunctionUi : FunctionUi<ConicFunction>
{
  const int LeftIndex = 0;
  const int RightIndex = 1;
  const int InteriorIndex = 2;
  const int FilletIndex = 3;

  /// <summary>
  /// Smallest allowed x-distance between the two ends, which keeps the later divisions by the span
  /// width finite.
  /// </summary>
  const double MinSpan = 1e-6;
  /// <summary>
  /// When _u and _v differ by less than this they are merged to their average; for example 0.40 and
  /// 0.41 both become 0.405.
  /// </summary>
  const double SnapTol = 0.02;

  static readonly Nomen LeftNomen = new("Left", "Left end of the conic span. The function is horizontal at this level to the left.");
  static readonly Nomen RightNomen = new("Right", "Right end of the conic span. The function is horizontal at this level to the right.");
  static readonly Nomen InteriorNomen = new("Shape", "Interior control point the conic passes through.");
  static readonly Nomen FilletNomen = new("Fillet", "Fillet radius. Sits at the span centre; drag up to round the ends, back to centre for none.");

  double _u;
  double _v;
  double _radius;

  /// <summary>
  /// _radius must be set before the fillet grip is added, because FilletLocation reads it to lift
  /// the grip above the span centre.
  /// </summary>
  public ConicFunctionUi(ConicFunction function) : base(function, AbstractIcon.FromName(nameof(ConicFunction)))
  {
    _u = function.InteriorU;
    _v = function.InteriorV;
    _radius = function.FilletRadius;

    Arguments.AddVector(LeftIndex, int.MinValue, LeftNomen, function.Corner0, GripShape.OpenDisc);
    Arguments.AddVector(RightIndex, int.MinValue, RightNomen, function.Corner1, GripShape.OpenDisc);
    Arguments.AddVector(InteriorIndex, int.MinValue, InteriorNomen, function.Interior, GripShape.SolidDiamond);
    Arguments.AddVector(FilletIndex, int.MinValue, FilletNomen, FilletLocation(function.Corner0, function.Corner1), GripShape.SolidDisc);

    Arguments.ArgumentsChanged += ArgumentsChangedHandler;
  }

  public ConicFunctionUi(IReader reader) : base(reader)
  {
    _u = reader.Number64(nameof(_u));
    _v = reader.Number64(nameof(_v));
    // Data without a radius entry loads with no fillet.
    _radius = reader.HasItem(nameof(_radius)) ? reader.Number64(nameof(_radius)) : 0.0;

    Arguments.ArgumentsChanged += ArgumentsChangedHandler;
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);

    writer.Number64(nameof(_u), _u);
    writer.Number64(nameof(_v), _v);
    writer.Number64(nameof(_radius), _radius);
  }

  Point2d BoxCentre(Point2d p0, Point2d p1) => new(0.5 * (p0.X + p1.X), 0.5 * (p0.Y + p1.Y));

  Point2d FilletLocation(Point2d p0, Point2d p1)
  {
    var centre = BoxCentre(p0, p1);
    return new(centre.X, centre.Y + _radius);
  }

  void ArgumentsChangedHandler(object sender, ArgumentEventArgs e)
  {
    var argLeft = Arguments.FindVector(LeftIndex);
    var argRight = Arguments.FindVector(RightIndex);
    var argInterior = Arguments.FindVector(InteriorIndex);
    var argFillet = Arguments.FindVector(FilletIndex);
    if (argLeft is null || argRight is null || argInterior is null || argFillet is null)
      return;

    // These are value copies, so any change made to them below has to be written back through
    // TryAssignValue.
    var left = argLeft.Location;
    var right = argRight.Location;

    var leftMoved = e.Arguments.Contains(LeftIndex);
    var rightMoved = e.Arguments.Contains(RightIndex);
    var interiorMoved = e.Arguments.Contains(InteriorIndex);
    var filletMoved = e.Arguments.Contains(FilletIndex);

    // Events are suspended so the grip reassignments below do not raise further change events; the
    // early return above happens before suspension, so it leaves the flag untouched.
    Arguments.SuspendEvents = true;

    // Enforce minimum span, pushing the moved end (or the right end if both moved).
    if (right.X - left.X < MinSpan)
    {
      // Example: with the left end at x=2 and the right end dragged to x=1.5, the right end is
      // moved to x=2.000001.
      if (rightMoved && !leftMoved)
        right.X = left.X + MinSpan;
      else if (leftMoved && !rightMoved)
        left.X = right.X - MinSpan;
      else
        right.X = left.X + MinSpan;

      argLeft.TryAssignValue(left);
      argRight.TryAssignValue(right);
    }

    var width = right.X - left.X;
    var height = right.Y - left.Y;

    // Recompute (u, v) from the interior grip and snap them together when close.
    if (interiorMoved)
    {
      var p = argInterior.Location;
      _u = Maths.Clip((p.X - left.X) / width, 0.0, 1.0);
      // With an almost flat box the vertical fraction cannot be divided out, so _v keeps its
      // previous value. Example: ends (0,0) and (10,5) with the grip at (3,2) give _u=0.3 and
      // _v=0.4.
      if (Math.Abs(height) > MinSpan)
        _v = Maths.Clip((p.Y - left.Y) / height, 0.0, 1.0);

      if (Math.Abs(_v - _u) < SnapTol)
      {
        var u = 0.5 * (_u + _v);
        _u = u;
        _v = u;
      }
    }

    // Reproject the interior grip back into the span box.
    argInterior.TryAssignValue(new Point2d(left.X + _u * width, left.Y + _v * height));

    // The interior grip has just been rebuilt from the clipped fractions, so moving an end drags
    // it along proportionally, and dragging it out of the box pins it to the edge.
    var centre = BoxCentre(left, right);

    // The fillet grip only drives the radius; it stays at the span centre.
    if (filletMoved)
      _radius = argFillet.Location.Y - centre.Y;

    // Clamp the radius to the largest allowed fillet.
    var maxRadius = ConicFunction.MaxFillet(left, right, _u, _v);
    // The clamp runs on every change, not only on fillet drags, so moving an end or the shape
    // point can shrink the radius. A fillet grip dragged below the centre gives a negative offset
    // and therefore zero.
    _radius = Maths.Clip(_radius, 0.0, maxRadius);

    // Resetting the grip discards any horizontal drag and keeps it on the span's centre line.
    argFillet.TryAssignValue(FilletLocation(left, right));

    Arguments.SuspendEvents = false;
  }

  protected override ConicFunction CreateFromArguments()
  {
    var argLeft = Arguments.FindVector(LeftIndex);
    var argRight = Arguments.FindVector(RightIndex);

    var left = argLeft.Location;
    var right = argRight.Location;

    // Repeats the span guard so the function is never built from ends closer than MinSpan,
    // whatever state the grips are in.
    if (right.X - left.X < MinSpan)
      right = new Point2d(left.X + MinSpan, right.Y);

    return new ConicFunction(left, right, _u, _v, _radius);
  }

  /// <summary>
  /// The grip set is fixed at four: every insertion and removal request below is refused.
  /// </summary>
  protected override bool VariableArguments => false;

  public override bool CanInsertVector(Point2d location, out Point2d actualLocation)
  {
    actualLocation = location;
    return false;
  }

  public override bool TryInsertVector(Point2d location) => false;

  protected override bool CanRemoveVector(VectorArgument vector) => false;

  public override bool TryRemoveVectors(VectorArgument[] vectors) => false;

  public override void DrawGripFlourishes(FunctionGraphics graphics)
  {
    base.DrawGripFlourishes(graphics);

    // A line from the span centre to the fillet grip,
    // so the fillet grip still reads as belonging to the conic.
    var argLeft = Arguments.FindVector(LeftIndex);
    var argRight = Arguments.FindVector(RightIndex);
    var argFillet = Arguments.FindVector(FilletIndex);
    if (argLeft is null || argRight is null || argFillet is null)
      return;

    var centre = BoxCentre(argLeft.Location, argRight.Location);
    graphics.DrawLine(centre, argFillet.Location, _inner);
  }

  protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
  {
    var function = Func;

    var x0 = graphics.Frame.X.Min;
    var x1 = graphics.Frame.X.Max;

    // The sample count follows the frame boundary width, clamped to 64–1024. A width of 300 gives
    // 300 intervals and 301 points; a width of 2000 gives 1024 intervals.
    var steps = Math.Max(2, (int)Math.Ceiling(graphics.Frame.Boundary.Width));
    var sampleCount = Math.Max(64, Math.Min(1024, steps));

    // A sorted set keeps the samples in x order and drops duplicates once the corner x-values are
    // added.
    var xs = new SortedSet<double>();

    for (int i = 0; i <= sampleCount; i++)
      xs.Add(x0 + (x1 - x0) * i / sampleCount);

    // Always sample exactly at the end locations so the flat sides look precise.
    if (function.Corner0.X > x0 && function.Corner0.X < x1)
      xs.Add(function.Corner0.X);
    if (function.Corner1.X > x0 && function.Corner1.X < x1)
      xs.Add(function.Corner1.X);

    var points = new List<Point2d>(xs.Count);
    foreach (var x in xs)
      points.Add(new Point2d(x, function.Y(x)));

    // The whole graph is returned as a single polyline.
    yield return points.ToArray();
  }
}
