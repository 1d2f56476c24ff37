/*
 * Builds outlines from line, arc and gap strokes and draws any fraction of them, so a shape can be
 * traced or erased over time. Each stroke maps a range [t0, t1] of its own 0..1 parameter onto
 * geometry in a GraphicsPath. CompoundStroke joins strokes by splitting one 0..1 parameter among
 * them in proportion to their lengths, so the pen moves at even speed. AnimatedPath gathers
 * strokes through its Add methods, each of which clears the cached compound. Draw rebuilds that
 * compound when it is needed, appends the requested range, then applies the location, scale and
 * angle before stroking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Animation;

/// <summary>
///   Serialised.
/// </summary>
public sealed class LineStroke : IAnimatedStroke {

  #region Constructors

  public LineStroke(PointF point0, PointF point1) {
    Point0 = point0;
    Point1 = point1;
    Length = point0.Distance(point1);
  }

  #endregion Constructors

  #region Properties

  public float Length { get; }
  public PointF Point0 { get; }
  public PointF Point1 { get; }

  #endregion Properties

  #region Methods

  public void AppendStroke(GraphicsPath path, double t0, double t1) {

    // A range that misses the stroke or has zero width adds nothing. For a line (0,0)-(8,0), t0 =
    // 0.25 and t1 = 0.5 give the segment (2,0)-(4,0).
    if (t0 >= 1 || t1 <= 0 || t0.Equals(t1)) return;

    var scratch0 = Point0;
    var scratch1 = Point1;

    // Endpoints are only moved when the bound lies inside the stroke, so t0 <= 0 or t1 >= 1 keeps
    // the original endpoint.
    if (t0 > 0) {
      scratch0 = Point0 + (float)t0 * (Point1 - Point0);
    }

    if (t1 < 1) {
      scratch1 = Point0 + (float)t1 * (Point1 - Point0);
    }

    path.AddLine(scratch0, scratch1);
  }

  #endregion Methods
}

/// <summary>
///   Serialised.
/// </summary>
public sealed class ArcStroke : IAnimatedStroke {

  #region Constructors

  public ArcStroke(ArcF arc) {
    _arc = arc;
    // The endpoints are taken at the arc's start angle and at start plus sweep, so neighbouring
    // gaps can join onto them.
    Point0 = arc.PointAt(arc.Start);
    Point1 = arc.PointAt(arc.Start + arc.Sweep);
    Length = arc.Length;
  }

  #endregion Constructors

  #region Properties

  public float Length { get; }
  public PointF Point0 { get; }
  public PointF Point1 { get; }

  #endregion Properties

  #region Methods

  public void AppendStroke(GraphicsPath path, double t0, double t1) {

    if (t0 >= 1.0 || t1 <= 0 || t0.Equals(t1)) return;

    //No clipping.
    if (t0 <= 0 && t1 >= 1) {
      path.AddArc(_arc);
      return;
    }

    // The parameter is applied to the sweep angle. For start 0 and sweep 360, t0 = 0.25 and t1 =
    // 0.5 give start 90 and sweep 90.
    var start = _arc.Start + (float)t0 * _arc.Sweep;
    var sweep = _arc.Sweep * (float)(t1 - t0);
    path.AddArc(new ArcF(_arc.Centre, _arc.Radius, start, sweep));
  }

  #endregion Methods

  #region Fields

  private readonly ArcF _arc;

  #endregion Fields
}

/// <summary>
///   Serialisable.
/// </summary>
public sealed class GapStroke : IAnimatedStroke {

  #region Constructors

  public GapStroke(PointF point0, PointF point1) {
    Point0 = point0;
    Point1 = point1;
    Length = point0.Distance(point1);
  }

  #endregion Constructors

  #region Properties

  public float Length { get; }
  public PointF Point0 { get; }
  public PointF Point1 { get; }

  #endregion Properties

  #region Methods

  /// <summary>
  /// Adds no geometry and only begins a new figure, so the next stroke is not joined to the
  /// previous one. Its length still takes a share of the compound parameter, so drawing pauses
  /// while it passes the gap.
  /// </summary>
  public void AppendStroke(GraphicsPath path, double t0, double t1) {

    if (t0 >= 1 || t1 <= 0 || t0.Equals(t1)) return;

    path.StartFigure();
  }

  #endregion Methods
}

/// <summary>
///   Serialised.
/// </summary>
public sealed class CompoundStroke : IAnimatedStroke {

  #region Constructors

  public CompoundStroke(IEnumerable<IAnimatedStroke> strokes)
    : this(strokes.ToArray()) { }

  public CompoundStroke(params IAnimatedStroke[] strokes) {

    _strokes = strokes.Duplicate();

    // With no strokes there would be no endpoints and no parameter split.
    if (_strokes.Length == 0) {
      throw new ArgumentException("A compound must contain at least a single stroke.");
    }

    Point0 = _strokes.First().Point0;
    Point1 = _strokes.Last().Point1;

    Count = _strokes.Length;

    var lengths = new float[Count];
    Length = 0;

    for (var i = 0; i < Count; i++) {
      lengths[i] = _strokes[i].Length;
      Length += lengths[i];
    }

    // A near-zero total would make lengthInv blow up and the boundaries meaningless.
    if (Length < 1e-32) {
      throw new
       ArgumentException("The sum-total of the stroke lengths must be significantly higher than zero.");
    }

    var lengthInv = 1f / Length;

    // Holds the cumulative boundaries, one more than the stroke count. Lengths 3 and 1 give 0,
    // 0.75, 1.
    _ts = new double[Count + 1];

    _ts[0] = 0;

    for (var i = 0; i < Count; i++) {
      _ts[i + 1] = _ts[i] + lengths[i] * lengthInv;
    }
    // Forces the last boundary to exactly 1 so float rounding cannot leave a sliver past the end.
    _ts[Count] = 1;
  }

  #endregion Constructors

  #region Properties

  public int Count { get; }
  public float Length { get; }
  public PointF Point0 { get; }
  public PointF Point1 { get; }

  #endregion Properties

  #region Methods

  public void AppendStroke(GraphicsPath path, double t0, double t1) {

    // Takes the whole compound in one pass, with no need to remap each stroke.
    if (t0 <= 0 && t1 >= 1) {
      foreach (var stroke in _strokes) {
        stroke.AppendStroke(path, 0, 1);
      }

      return;
    }

    for (var i = 0; i < Count; i++) {
      var k = i + 1;

      // Skips strokes that end before the range. Because the boundaries rise, the loop can stop at
      // the first stroke that starts after t1.
      if (t0 >= _ts[k]) continue;

      if (t1 <= _ts[i]) break;

      if (t0 <= _ts[i] && t1 >= _ts[k]) {
        _strokes[i].AppendStroke(path, 0, 1);
        continue;
      }

      // Maps the global range into this stroke's local range. With boundaries 0, 0.75, 1 and range
      // 0.5..0.9, stroke 0 gets 0.667..1.2, clipped to 0.667..1. Stroke 1 gets -1..0.6, clipped to
      // 0..0.6.
      var local0 = (t0 - _ts[i]) / (_ts[k] - _ts[i]);
      var local1 = (t1 - _ts[i]) / (_ts[k] - _ts[i]);

      local0 = local0.Clip(0, 1);
      local1 = local1.Clip(0, 1);

      // Clipping can collapse the range to a point, and that stroke is then left out.
      if (local0.Equals(local1)) continue;

      _strokes[i].AppendStroke(path, local0, local1);
    }
  }

  public IAnimatedStroke[] ToArray() {
    return _strokes.Duplicate();
  }

  #endregion Methods

  #region Fields

  private readonly IAnimatedStroke[] _strokes;
  private readonly double[] _ts;

  #endregion Fields
}

public sealed class AnimatedPath {

  #region Constructors

  public AnimatedPath() { }

  /// <summary>
  /// Every stroke is checked before any is added, so a null leaves the path unchanged.
  /// </summary>
  public AnimatedPath(IEnumerable<IAnimatedStroke> strokes) {

    if (strokes is null) throw new ArgumentNullException(nameof(strokes));

    foreach (var stroke in strokes) {

      if (stroke is null) throw new ArgumentException("Stroke collection may not contain null strokes.");
    }
    _strokes.AddRange(strokes);
  }

  #endregion Constructors

  #region Methods

  /// <summary>
  ///   Creates an X shaped path.
  /// </summary>
  /// <param name="size">Size in 1/100 device pixels.</param>
  /// <returns>Path instance</returns>
  public static AnimatedPath CreateErrorPath(float size) {
    // Scaling by sqrt(0.5) gives each diagonal a total length of 2 × size, the same span as a
    // horizontal line from -size to size. The gap's placeholder points are replaced in Draw.
    size *= (float)Math.Sqrt(0.5);
    return new AnimatedPath(new IAnimatedStroke[]
    {
      new LineStroke(new PointF(-size, -size), new PointF(size, size)),
      new GapStroke(new PointF(0, 0), new PointF(1.0f, 1.0f)),
      new LineStroke(new PointF(size, -size), new PointF(-size, size))
    });
  }

  /// <summary>
  /// A short line and a full 360-degree arc, split by a gap so the arc is not joined to the line.
  /// </summary>
  public static AnimatedPath CreateWarningPath(float size) {
    return new AnimatedPath(new IAnimatedStroke[]
     {
       new LineStroke(new PointF(0, -size), new PointF(0, 0)),
       new GapStroke(new PointF(0, 0), new PointF(1.0f, 1.0f)),
       new ArcStroke(new ArcF(0, 0.75f * size, 0.2f * size, 0, 360))
     });
  }

  /// <summary>
  ///   Creates an V shaped path.
  /// </summary>
  /// <param name="size">Size in 1/100th pixel units.</param>
  /// <returns>Path instance</returns>
  public static AnimatedPath CreateSuccessPath(float size) {
    // The two lines share the point (-0.25s, 0.75s), so the tick is drawn as one connected figure
    // with no gap.
    size *= (float)Math.Sqrt(0.5);
    return new AnimatedPath(new IAnimatedStroke[]
    {
      new LineStroke(new PointF(-size, 0), new PointF(-0.25f * size, 0.75f * size)),
      new LineStroke(new PointF(-0.25f * size, 0.75f * size), new PointF(size, -0.5f * size))
    });
  }

  /// <summary>
  ///   Creates an circle shaped path.
  /// </summary>
  /// <param name="size">Size in 1/100th pixel units.</param>
  /// <returns>Path instance</returns>
  public static AnimatedPath CreateMessagePath(float size) {
    return new AnimatedPath(new IAnimatedStroke[]
    {
      new ArcStroke(new ArcF(0, 0, 0.75f * size, 0, 360))
    });
  }

  #endregion Methods

  #region Properties

  public int Count => _strokes.Count;

  public int Gaps {
    get {
      var count = 0;
      foreach (var stroke in _strokes) {
        if (stroke is GapStroke) count++;
      }
      return count;
    }
  }

  #endregion Properties

  #region Methods

  /// <summary>
  /// Does nothing on an empty path or after a gap, so gaps never stack at the end. Its placeholder
  /// endpoints are replaced in Draw.
  /// </summary>
  public void AddGap() {
    if (Count == 0) return;
    if (_strokes[Count - 1] is GapStroke) return;

    _strokes.Add(new GapStroke(new PointF(0, 0), new PointF(1, 1)));
    _compound = null;
  }

  public void AddLine(float x0, float y0, float x1, float y1) {
    AddLine(new PointF(x0, y0), new PointF(x1, y1));
  }

  public void AddLine(PointF point0, PointF point1) {
    // A zero-length line would add no length and only a degenerate figure, so it is dropped.
    if (point0.Equals(point1)) return;

    var stroke = new LineStroke(point0, point1);
    _strokes.Add(stroke);
    _compound = null;
  }

  public void AddLines(params PointF[] points) {
    // Null input and fewer than two points both throw ArgumentNullException.
    if (points == null || points.Length < 2) throw new ArgumentNullException(nameof(points));

    for (var i = 0; i < points.Length - 1; i++) {
      AddLine(points[i], points[i + 1]);
    }
  }

  public void AddCircle(CircleF circle) {
    if (circle.Radius.Equals(0)) return;

    // The full circle starts at the 270-degree angle.
    var stroke = new ArcStroke(new ArcF(circle.Centre, circle.Radius, 270, 360));
    _strokes.Add(stroke);
    _compound = null;
  }

  public void AddArc(ArcF arc) {
    if (arc.Radius.Equals(0) || arc.Sweep.Equals(0)) return;

    _strokes.Add(new ArcStroke(arc));
    _compound = null;
  }

  public void Draw(Graphics graphics, Pen pen, double key, PointF location) {
    Draw(graphics, pen, key, location, 1, 0);
  }

  /// <summary>
  /// Key 0..1 grows the path from its start up to key. Key 1..2 draws key - 1 up to 1, so the start
  /// moves forward and the shape is erased. Key 1.25 draws 0.25..1, and keys at 0 or 2 and beyond
  /// draw nothing.
  /// </summary>
  public void Draw(Graphics graphics, Pen pen, double key, PointF location, float scale, float angle) {

    //Cannot draw.
    if (key <= 0 || key >= 2) return;

    if (key <= 1) {
      Draw(graphics, pen, 0, key, location, scale, angle);
    } else {
      Draw(graphics, pen, key - 1, 1, location, scale, angle);
    }
  }

  public void Draw(Graphics graphics, Pen pen, double t0, double t1, PointF location) {
    Draw(graphics, pen, t0, t1, location, 1, 0);
  }

  public void Draw(Graphics graphics, Pen pen, double t0, double t1, PointF location, float scale, float angle) {

    // This guard matters because CompoundStroke rejects an empty stroke list.
    if (Count == 0) {
      return;
    }

    t0 = t0.Clip(0, 1);
    t1 = t1.Clip(0, 1);

    if (t0 >= t1) {
      return;
    }

    // The cache is rebuilt only after an Add method has cleared it. Interior gaps are widened from
    // the previous stroke's end to the next stroke's start, so their length matches the jump. A
    // gap in the first position keeps its placeholder.
    if (_compound == null) {
      var strokes = _strokes.ToArray();

      for (var i = 1; i < strokes.Length - 1; i++) {
        if (strokes[i] is GapStroke) {
          strokes[i] = new GapStroke(_strokes[i - 1].Point1, strokes[i + 1].Point0);
        }
      }

      //Remove trailing gaps.
      if (strokes.Last() is GapStroke) {
        strokes = strokes.RemoveAt(strokes.Length - 1);
      }

      // This can still throw if the total length of all strokes is near zero.
      _compound = new CompoundStroke(strokes);
    }

    var scratch = new GraphicsPath();
    _compound.AppendStroke(scratch, t0, t1);

    // The matrix is only built when location, scale or angle differ from identity. The calls run
    // in the order translate, scale, rotate.
    if (!location.X.Equals(0) || !location.Y.Equals(0) || !scale.Equals(1) || !angle.Equals(0)) {
      var m = Matrix.Create();
      m.Translate(location.X, location.Y);
      m.Scale(scale);
      m.Rotate(angle);
      scratch.Transform(m);
    }
    graphics.DrawPath(pen, scratch);
    scratch.Dispose();
  }

  #endregion Methods

  #region Fields

  /// <summary>
  /// Cached compound for Draw. It is null whenever _strokes has changed since the last draw.
  /// </summary>
  private CompoundStroke _compound;
  private readonly List<IAnimatedStroke> _strokes = new List<IAnimatedStroke>();

  #endregion Fields
}
