using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Animation
{
  /// <summary>
  /// Represents an animated path.
  /// </summary>
  public sealed class AnimatedPath
  {
    /// <summary>
    /// Cached compound built lazily in Draw; every method that adds a stroke resets it so the next
    /// draw rebuilds it.
    /// </summary>
    private CompoundStroke _compound;
    private readonly List<IAnimatedStroke> _strokes = new List<IAnimatedStroke>();

    /// <summary>
    /// Initializes a new instance of the <see cref="AnimatedPath"/> class.
    /// </summary>
    public AnimatedPath() {}

    /// <summary>
    /// Initializes a new instance of the <see cref="AnimatedPath"/> class.
    /// </summary>
    /// <param name="strokes">The stroke collection which forms the path.</param>
    public AnimatedPath(IEnumerable<IAnimatedStroke> strokes)
    {
      if (strokes == null) throw new ArgumentNullException(nameof(strokes));

      foreach (var stroke in strokes)
      {
        if (stroke == null) throw new ArgumentException("Stroke collection may not contain null strokes.");
      }

      _strokes.AddRange(strokes);
    }

    /// <summary>
    /// Creates an animated cross path (useful for indicating cancellation or error).
    /// </summary>
    /// <param name="size">The overall size of the cross path.</param>
    /// <returns>The cross path.</returns>
    public static AnimatedPath CreateErrorPath(float size)
    {
      // Scaling by the square root of 0.5 makes each diagonal, from corner to corner, twice the
      // given size long.
      size *= (float)Math.Sqrt(0.5);

      // The gap's points are placeholders that Draw replaces with the neighbouring stroke ends;
      // its length decides how long the pause between the two lines lasts.
      return new AnimatedPath(new IAnimatedStroke[]
      {
        new LineStroke(new PointF(-size, -size), new PointF(size, size)), 
        new GapStroke(new PointF(0.0f, 0.0f), new PointF(1.0f, 1.0f)), 
        new LineStroke(new PointF(size, -size), new PointF(-size, size))
      });
    }

    /// <summary>
    /// Creates an animated exclamation mark path (useful for indicating warning).
    /// </summary>
    /// <param name="size">The overall size of the exclamation mark path.</param>
    /// <returns>The exclamation mark path.</returns>
    public static AnimatedPath CreateWarningPath(float size)
    {
      return new AnimatedPath(new IAnimatedStroke[]
      {
        new LineStroke(new PointF(0.0f, -size), new PointF(0.0f, 0.0f)), 
        new GapStroke(new PointF(0.0f, 0.0f), new PointF(1.0f, 1.0f)), 
        new ArcStroke(new ArcF(0.0f, 0.75f * size, 0.2f * size, 0, 360.0f))
      });
    }

    /// <summary>
    /// Creates an animated check mark path (useful for indicating successor that something has been completed).
    /// </summary>
    /// <param name="size">The overall size of the check mark path.</param>
    /// <returns>The check mark path.</returns>
    public static AnimatedPath CreateSuccessPath(float size)
    {
      size *= (float)Math.Sqrt(0.5);

      return new AnimatedPath(new IAnimatedStroke[]
      {
        new LineStroke(new PointF(-size, 0.0f), new PointF(-0.25f * size, 0.75f * size)),
        new LineStroke(new PointF(-0.25f * size, 0.75f * size), new PointF(size, -0.5f * size))
      });
    }

    /// <summary>
    /// Creates an animated circle path (useful for indicating a loading state, e.g..).
    /// </summary>
    /// <param name="size">The radius of the circle path.</param>
    /// <returns>The circle path.</returns>
    public static AnimatedPath CreateMessagePath(float size)
    {
      return new AnimatedPath(new IAnimatedStroke[]
      {
        new ArcStroke(new ArcF(0.0f, 0.0f, 0.75f * size, 0.0f, 360.0f))
      });
    }

    /// <summary>
    /// Creates an arrow path.
    /// </summary>
    /// <param name="size">The overall size of the arrow path.</param>
    /// <param name="angle">The angle in degrees at which the arrow should be pointing (0 points east, 180 points west).</param>
    /// <returns>The arrow path.</returns>
    public static AnimatedPath CreateArrowPath(float size, float angle)
    {
      var sin = (float) Math.Sin((Math.PI / 180.0) * angle);
      var cos = (float) Math.Cos((Math.PI / 180.0) * angle);

      var point0 = new PointF(size * cos, size * sin);
      // The shaft extends 1.2 times the size behind the centre, opposite the tip.
      var point1 = new PointF(-1.2f * point0.X, -1.2f * point0.Y);
      // Points 2 and 3 lie perpendicular to the direction, one on each side, and form the two
      // barbs meeting at the tip.
      var point2 = new PointF(-size * sin, size * cos);
      var point3 = new PointF(size * sin, -size * cos);

      return new AnimatedPath(new IAnimatedStroke[]
      {
        new LineStroke(point1, point0),
        new GapStroke(point0, point2),
        new LineStroke(point2, point0),
        new LineStroke(point0, point3)
      });
    }

    /// <summary>
    /// Gets the number of strokes which form this path.
    /// </summary>
    public int Count => _strokes.Count;

    /// <summary>
    /// Gets the number of gaps which form this path.
    /// </summary>
    public int Gaps
    {
      get
      {
        var i = 0;
        foreach (var stroke in _strokes)
        {
          if (stroke is GapStroke) ++i;
        }
        return i;
      }
    }

    /// <summary>
    /// Appends a new gap to the path.
    /// </summary>
    public void AddGap()
    {
      if (Count == 0) return;
      // No gap is added to an empty path or right after another gap, so gaps never come first and
      // never sit side by side.
      if (_strokes[Count - 1] as GapStroke != null) return;

      // The endpoints are placeholders; Draw replaces them with the adjacent stroke ends.
      _strokes.Add(new GapStroke(new PointF(0.0f, 0.0f), new PointF(1.0f, 1.0f)));
      _compound = null;

    }

    /// <summary>
    /// Appends a straight line to the path.
    /// </summary>
    /// <param name="x0">The x-coordinate of the start of the straight line.</param>
    /// <param name="y0">The y-coordinate of the start of the straight line.</param>
    /// <param name="x1">The x-coordinate of the end of the straight line.</param>
    /// <param name="y1">The y-coordinate of the end of the straight line.</param>
    public void AddLine(float x0, float y0, float x1, float y1)
    {
      AddLine(new PointF(x0, y0), new PointF(x1, y1));
    }

    /// <summary>
    /// Appends a stright line to the path.
    /// </summary>
    /// <param name="point0">The location of the start of the straight line.</param>
    /// <param name="point1">The location of the end of the straight line.</param>
    public void AddLine(PointF point0, PointF point1)
    {
      // Zero-length lines are dropped so they take no time and add no degenerate stroke.
      if (point0.Equals(point1)) return;

      _strokes.Add(new LineStroke(point0, point1));
      _compound = null;
    }

    /// <summary>
    /// Appends a list of straight lines to the path.
    /// </summary>
    /// <param name="points">The locations of the points of the lines.</param>
    public void AddLines(params PointF[] points)
    {
      // At least two points are needed to form a line.
      if (points == null || points.Length < 2) throw new ArgumentNullException(nameof(points));

      for (var i = 0; i < points.Length - 1; i++) AddLine(points[i], points[i + 1]);
    }

    /// <summary>
    /// Appends a circle as an arc to the path.
    /// </summary>
    /// <param name="circle">The geometry of the circle.</param>
    public void AddCircle(CircleF circle)
    {
      if (circle.Radius.Equals(0.0f)) return;

      // The circle starts at 270 degrees and sweeps a full turn.
      _strokes.Add(new ArcStroke(new ArcF(circle.Centre, circle.Radius, 270.0f, 360.0f)));
      _compound = null;
    }

    /// <summary>
    /// Appends an arc to the path.
    /// </summary>
    /// <param name="arc">The geometry of the arc.</param>
    public void AddArc(ArcF arc)
    {
      if (arc.Radius.Equals(0.0f) || arc.Sweep.Equals(0.0f)) return;

      _strokes.Add(new ArcStroke(arc));
      _compound = null;
    }

    /// <summary>
    /// Draws a specific portion of the path.
    /// </summary>
    /// <param name="graphics">The graphics object to draw onto.</param>
    /// <param name="pen">The pen to draw with.</param>
    /// <param name="key">The portion of the path to sample as a value between 0.0 and 2.0.</param>
    /// <param name="location">A 2d translation vector.</param>
    public void Draw(Graphics graphics, Pen pen, double key, PointF location)
    {
      Draw(graphics, pen, key, location, 1.0f, 0.0f);
    }

    /// <summary>
    /// Draws a specific portion of the path.
    /// </summary>
    /// <param name="graphics">The graphics object to draw onto.</param>
    /// <param name="pen">The pen to draw with.</param>
    /// <param name="key">The portion of the path to sample as a value between 0.0 and 2.0.</param>
    /// <param name="location">A 2d translation vector.</param>
    /// <param name="scale">An additional scale factor to apply to the drawing.</param>
    /// <param name="angle">An additional rotation angle in degrees to apply to the drawing.</param>
    public void Draw(Graphics graphics, Pen pen, double key, PointF location, float scale, float angle)
    {
      // The key runs from 0.0 to 2.0: the first half draws the path in from its start, the second
      // half erases it from its start, and nothing is drawn at either end.
      if (key <= 0.0 || key >= 2.0) return;
      // For example key 1.5 draws only the range from 0.5 to 1.0.
      if (key <= 1.0) { Draw(graphics, pen, 0.0, key, location, scale, angle); return; }
      Draw(graphics, pen, key - 1.0, 1.0, location, scale, angle);
    }

    /// <summary>
    /// Draws a specific portion of the path.
    /// </summary>
    /// <param name="graphics">The graphics object to draw onto.</param>
    /// <param name="pen">The pen to draw with.</param>
    /// <param name="t0">The starting position on the path to draw as a value between 0.0 and 1.0.</param>
    /// <param name="t1">The stopping position on the path to draw as a value between 0.0 and 1.0.</param>
    /// <param name="location">A 2d translation vector.</param>
    public void Draw(Graphics graphics, Pen pen, double t0, double t1, PointF location)
    {
      Draw(graphics, pen, t0, t1, location, 1.0f, 0.0f);
    }

    /// <summary>
    /// Draws a specific portion of the path.
    /// </summary>
    /// <param name="graphics">The graphics object to draw onto.</param>
    /// <param name="pen">The pen to draw with.</param>
    /// <param name="t0">The starting position on the path to draw as a value between 0.0 and 1.0.</param>
    /// <param name="t1">The stopping position on the path to draw as a value between 0.0 and 1.0.</param>
    /// <param name="location">A 2d translation vector.</param>
    /// <param name="scale">An additional scale factor to apply to the drawing.</param>
    /// <param name="angle">An additional rotation angle in degrees to apply to the drawing.</param>
    public void Draw(Graphics graphics, Pen pen, double t0, double t1, PointF location, float scale, float angle)
    {
      if (Count == 0) return;

      t0 = t0.Clip(0.0, 1.0);
      t1 = t1.Clip(0.0, 1.0);

      // An empty or reversed range draws nothing.
      if (t0 >= t1) return;

      if (_compound == null)
      {
        var strokes = _strokes.ToArray();

        // Each inner gap is rebuilt to span from the end of the previous stroke to the start of
        // the next, so its length matches the distance it jumps.
        for (var i = 1; i < strokes.Length - 1; i++)
        {
          if (strokes[i] as GapStroke != null)
            strokes[i] = new GapStroke(_strokes[i - 1].Point1, strokes[i + 1].Point0);
        }

        // A trailing gap is dropped since no stroke follows it; only inner gaps are adjusted, so a
        // leading gap keeps its placeholder points.
        if (strokes.Last() as GapStroke != null)
          strokes = strokes.RemoveAt(strokes.Length - 1);

        _compound = new CompoundStroke(strokes);
      }

      var path = new GraphicsPath();
      _compound.AppendStroke(path, t0, t1);

      // The transform is built only when it would change something.
      if ((location.X != 0.0f || location.Y != 0.0f || !scale.Equals(1.0f) || !angle.Equals(0.0f)))
      {
        // Steps are applied in order: translate, then scale, then rotate, so rotation and scale
        // act about the path origin before the move.
        var transform = Matrix.Create();
        transform.Translate(location.X, location.Y);
        transform.Scale(scale);
        transform.Rotate(angle);
        path.Transform(transform);
      }

      graphics.DrawPath(pen, path);
      path.Dispose();
    }
  }
}
